/*
 * Grid layout group that picks its column count from the available width and then stretches cell
 * width to fill that width. All placement happens in CalculateLayoutInputHorizontal, which also
 * reports the resulting height; the other layout passes do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
public class FlexibleGridLayout : LayoutGroup {
	int rows;
	int columns;
	float count;
	public Vector2 cellSize;
	public Vector2 spacing;

	public float minCeilWidth = 290f;
	public float maxCeilWidth = 350f;

	/// <summary>
	/// Counts the direct children returned by GetComponentsInChildren, which by default leaves out
	/// inactive objects.
	/// </summary>
	int activeChildCount {
		get {
			Transform[] childrens = GetComponentsInChildren<Transform>();
			int _cc = 0;
			
			for (int i = 0; i < childrens.Length; i++) {
				if (childrens[i].parent == transform)
					_cc ++;
			}

			return _cc;
		}
	}

	public override void CalculateLayoutInputHorizontal() {
		base.CalculateLayoutInputHorizontal ();
		count = activeChildCount;
		float rMinClCol = (rectTransform.rect.width - (padding.left + padding.right) + spacing.x) / (minCeilWidth + spacing.x); 
		float rMaxClCol = (rectTransform.rect.width - (padding.left + padding.right) + spacing.x) / (maxCeilWidth + spacing.x); 

		// Averages the column counts that fit at minimum and maximum cell width. Example: width
		// 1000, no padding and spacing.x 10 give 1010/300 = 3.37 and 1010/360 = 2.81, averaging
		// 3.09, which rounds to 3 columns of (1000-20)/3 = 326.7 each; 7 children then need 3
		// rows.
		columns = Mathf.Max(Mathf.RoundToInt(0.5f * (rMaxClCol + rMinClCol)), 1);
		rows = Mathf.CeilToInt(count / (float)columns);
		cellSize.x = (rectTransform.rect.width - (padding.left + padding.right) - spacing.x * (columns - 1)) / columns;

		int _c = 0, _r = 0;
		for (int _i = 0; _i < count; _i ++) {
			// Children fill row by row; for example, index 4 with 3 columns lands in row 1, column
			// 1.
			_r = _i / columns;
			_c = _i % columns;

			RectTransform _item = rectChildren[_i];

			float w = cellSize.x * _c + spacing.x * _c + padding.left;
			float h = cellSize.y * _r + spacing.y * _r + padding.top;
			
			SetChildAlongAxis(_item, 0, w, cellSize.x);
			SetChildAlongAxis(_item, 1, h, cellSize.y);
		}

		// Height of all rows plus padding, reported as the vertical layout input so that layout
		// controllers reading this group see the grid's full height.
		float fh = rows * cellSize.y + (rows - 1) * spacing.y + padding.top + padding.bottom;

		SetLayoutInputForAxis(fh, fh, fh, 1);
	}

	public override void CalculateLayoutInputVertical() {

	}

	public override void SetLayoutVertical() {

	}

	public override void SetLayoutHorizontal() {

	}
}
