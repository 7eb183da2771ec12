// Stands in for the native screenshot/share component on the App object: SaveScreenshot counts
// the screenshot and logs the path it would be saved to. No image is captured, written or shared.
using System.IO;
using UnityEngine;

public class NativeShare : MonoBehaviour
{
    public int screenshotCount;
    public string lastScreenshotPath;

    public void SaveScreenshot()
    {
        screenshotCount++;
        lastScreenshotPath = Path.Combine(Application.persistentDataPath, "screenshot" + screenshotCount + ".png");
        Debug.Log("NativeShare: screenshot " + lastScreenshotPath);
    }
}
