using UnityEngine.UI;

/// <summary>
/// Text whose currency icon sits on the place a transparent "$" reserves in the text.
/// </summary>
public class TextWithIcon : Text
{
}
