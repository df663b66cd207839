using UnityEngine;
using TMPro;

public class ScoreController : MonoBehaviour
{
    public TextMeshProUGUI text;

    /// <summary>
    /// Shows the size in eighths, for example 12/8.
    /// </summary>
    public void SetValue(int value) {
        text.text = value + "/8";
    }
}
