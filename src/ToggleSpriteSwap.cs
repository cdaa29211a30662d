using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// An on/off switch drawn by swapping sprites. Clicks are not handled here: the owner decides and
/// sets IsOn.
/// </summary>
public class ToggleSpriteSwap : MonoBehaviour
{
    public Image targetImage;
    public Sprite onSprite;
    public Sprite offSprite;

    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

    [SerializeField] private bool m_isOn;

    public bool IsOn
    {
        get { return m_isOn; }
        set
        {
            if (m_isOn == value) return;
            m_isOn = value;
            UpdateSprite();
            onValueChanged.Invoke(value);
        }
    }

    void Start()
    {
        UpdateSprite();
    }

    private void UpdateSprite()
    {
        targetImage.sprite = m_isOn ? onSprite : offSprite;
    }
}
