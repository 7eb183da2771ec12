/*
 * When the button fires, asks the NativeShare component on the App singleton to save a screenshot.
 */
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.UI;

public class CaptureButton : MonoBehaviour
{
    [DllImport("__Internal")]
    private static extern void _PlaySystemShutterSound();


    public void CaptureScreenShot()
    {
        App.instance.GetComponent<NativeShare>().SaveScreenshot();
    }

}
