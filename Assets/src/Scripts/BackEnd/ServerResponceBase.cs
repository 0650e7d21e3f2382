/*
 * Holds the common success, errorText and price fields of a server reply, read from a decoded JSON
 * hashtable.
 */
using System.Collections;
using UnityEngine;

public class ServerResponceBase
{
    public int price;
    public bool success = true;
    public string errorText = string.Empty;

    public ServerResponceBase()
    {

    }

    public ServerResponceBase(Hashtable hash)
    {
        // A null hash keeps the defaults: success true, empty errorText and price 0. A hash
        // without "success" gives false.
        if(hash == null)
            return;

        this.success = CUtility.TryGetBool(hash, "success", false);
        this.errorText = CUtility.TryGetString(hash, "errorText");
        this.price = CUtility.TryGetInt(hash, "price");
    }
}
