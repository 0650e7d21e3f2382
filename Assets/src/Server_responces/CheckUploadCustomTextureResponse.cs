/*
 * Carries only the base response data; the constructor adds nothing.
 */
using UnityEngine;

public class CheckUploadCustomTextureResponse : ServerResponceBase
{
    public CheckUploadCustomTextureResponse()
    {
    }
}
