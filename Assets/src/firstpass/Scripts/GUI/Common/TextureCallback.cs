using UnityEngine;

/// <summary>
/// Receives a loaded or chosen texture (null when there is none).
/// </summary>
public delegate void TextureCallback(Texture2D texture);
