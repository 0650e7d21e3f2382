/*
 * Computes the four corners of a rectangle centred on a transform's position. The corners sit half
 * the size along the forward and right axes and are raised half the height along up. They are
 * computed once, in the constructor, and stored in a fixed order. A yaw-based offset then rotates
 * which stored corner each named getter returns, so the names follow the object's yaw in quarter
 * turns. Moving the transform afterwards does not update the corners.
 */
using UnityEngine;

public class LocalVerticesInWorldDirections2D
{

	private Vector3 _centre;
	private Vector3 _halfSize;
	
	private Vector3 rightTopInWorldSpace;
	private Vector3 leftTopInWorldSpace;
	private Vector3 rightBottomInWorldSpace;
	private Vector3 leftBottomInWorldSpace;
	public Vector3 LeftTopInWorldSpace
	{
		get { return VerticesInWorldDirections[MovePointer(3 + offset)]; }
		private set { leftTopInWorldSpace = value; }
	}
	public Vector3 RightTopInWorldSpace
	{
		get { return VerticesInWorldDirections[MovePointer(2 + offset)]; }
		private set { rightTopInWorldSpace = value; }
	}
	public Vector3 RightBottomInWorldSpace
	{
		get { return VerticesInWorldDirections[MovePointer(1 + offset)]; }
		private set { rightBottomInWorldSpace = value; }
	}
	public Vector3 LeftBottomInWorldSpace
	{
		get { return VerticesInWorldDirections[MovePointer(0 + offset)]; }
		private set { leftBottomInWorldSpace = value; }
	}
	private Vector3 leftTopInLocalSpace;
	private Vector3 rightTopInLocalSpace;
	private Vector3 rightBottomInLocalSpace;
	private Vector3 leftBottomInLocalSpace;
	
	private enum Points 
	{
		leftBottomInLocalSpace,
		rightBottomInLocalSpace,
		rightTopInLocalSpace,
		leftTopInLocalSpace
	}
	private Vector3[] VerticesInWorldDirections;
	
	private Transform _transform;
	private int offset;
	
	public LocalVerticesInWorldDirections2D(Transform transform, Vector3 size)
	{
		_transform = transform;
		_centre = transform.position;
		_halfSize = size * 0.5f;
		InitVerticesArray();
		CalculateArrayPointerOffset();
	}
	private void InitVerticesArray()
	{
		VerticesInWorldDirections = new Vector3[4];
		leftTopInLocalSpace = _centre + _transform.forward * _halfSize.z + _transform.up * _halfSize.y -
		                           _transform.right * _halfSize.x ;
		rightTopInLocalSpace = _centre + _transform.forward * _halfSize.z + _transform.up * _halfSize.y +
		                      _transform.right * _halfSize.x ;
		rightBottomInLocalSpace = _centre - _transform.forward * _halfSize.z + _transform.up * _halfSize.y +
		                         _transform.right * _halfSize.x ;
		leftBottomInLocalSpace = _centre  - _transform.forward * _halfSize.z + _transform.up * _halfSize.y -
		                        _transform.right * _halfSize.x ;
		
		VerticesInWorldDirections[(int)Points.leftTopInLocalSpace] = leftTopInLocalSpace;
		VerticesInWorldDirections[(int)Points.rightTopInLocalSpace] = rightTopInLocalSpace;
		VerticesInWorldDirections[(int)Points.rightBottomInLocalSpace] = rightBottomInLocalSpace;
		VerticesInWorldDirections[(int)Points.leftBottomInLocalSpace] = leftBottomInLocalSpace;
	}
	private void CalculateArrayPointerOffset()
	{
		int intervalDivider = 90;
		int initShift = 45;
		// Rounds the yaw to the nearest quarter turn. Examples: 0° gives 0, 90° gives 1, and 350°
		// gives 4 (395 / 90, truncated). Since eulerAngles.y lies in [0, 360), the offset is
		// always between 0 and 4.
		offset = (int) ((_transform.rotation.eulerAngles.y + initShift) / intervalDivider);
	}
	private int MovePointer(int srcPointer)
	{
		int lastElementIndex = VerticesInWorldDirections.Length - 1;
		// Wraps an index once past the last element. The largest possible request, 3 + 4, becomes
		// 3, so every index stays in range. Example: at yaw 90, LeftTopInWorldSpace asks for 4 and
		// gets 0, the stored left-bottom corner.
		return srcPointer > lastElementIndex ? srcPointer - lastElementIndex - 1 : srcPointer;
	}
}
