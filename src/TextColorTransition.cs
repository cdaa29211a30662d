/*
 * Switches the Text on this GameObject between two assigned colors; the Text is fetched once in
 * Start, so both transition methods rely on Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextColorTransition : MonoBehaviour
{
    public Color normalColor;
    public Color highlightedColor;
    private Text textToChange;

    private void Start()
    {
        textToChange = GetComponent<Text>();
    }

    public void TransitionToNormalColor()
    {
        textToChange.color = normalColor;
    }

    public void TransitionToHighlightedColor()
    {
        textToChange.color = highlightedColor;
    }
}
