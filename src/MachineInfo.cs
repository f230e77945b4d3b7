/*
 * Returns the text of the first network interface physical address that is not empty, scanning
 * interfaces in the order the system lists them.
 */
using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// 機器資訊
/// </summary>
public static class MachineInfo
{
    public static string GetMacAddress()
    {
        NetworkInterface[] card = NetworkInterface.GetAllNetworkInterfaces();
        foreach (NetworkInterface tempCard in card)
        {
            PhysicalAddress pa = tempCard.GetPhysicalAddress();
            if (pa.ToString() != "")
            {
                return pa.ToString();
            }
        }
        // When no interface reports an address, the literal string error is returned instead of
        // throwing.
        return "error";
    }
}
