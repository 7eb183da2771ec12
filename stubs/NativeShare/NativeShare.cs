// Stands in for the native screenshot/share component on the App object: SaveScreenshot counts
// the screenshot and logs the path it would be saved to. No image is captured, written or shared.
using System.IO;
using UnityEngine;

public class NativeShare : MonoBehaviour
{
    public int screenshotCount;

    public void SaveScreenshot()
    {
        screenshotCount++;
        Debug.Log("NativeShare: screenshot " + Path.Combine(Application.persistentDataPath, "screenshot" + screenshotCount + ".png"));
    }
}
