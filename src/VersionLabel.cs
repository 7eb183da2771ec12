/*
 * On Start, fills this object's Text with "ver. " plus the app version, a dot, and the first two
 * space-separated words of the buildNumber text resource.
 */
using UnityEngine;
using UnityEngine.UI;

//버전 text파일에서 읽어서 상단에 타이틀에 버전을 노출하도록 구현
public class VersionLabel : MonoBehaviour
{

    public const string versionFile = "buildNumber";
    public const string versionFilePath = "Assets/Resources/buildNumber.txt";

    void Start()
    {

        Object textFile = Resources.Load(versionFile, typeof(TextAsset));
        // The resource must exist and hold at least two space-separated words, since word[1] is
        // read.
        string[] word = textFile.ToString().Split(' ');        

        Text lb = GetComponent<Text>();
        lb.text = "ver. " + Application.version + "." + word[0] + " " + word[1];
    }
}
