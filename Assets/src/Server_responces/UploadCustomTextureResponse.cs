/*
 * Holds the server's reply for an uploaded custom texture and its lot.
 */
using UnityEngine;

public class UploadCustomTextureResponse : ServerResponceBase
{
    public jsLot lot;
    public string id;
    public string url;
}
