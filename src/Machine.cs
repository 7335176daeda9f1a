/*
 * Plain record for one printer entry, as ConfigureData reads it from the XML.
 */
using UnityEngine;

public class Machine
{
    public int nameid;
    public string icon;
    public Vector3 size;
    public string[] materials;
}
