using UnityEngine;

public class UICurrencyIcon : MonoBehaviour
{
    public eType m_currType;

    public PackedSprite m_sprite;

    public enum eType
    {
        ZOLLARS,
        ZIOMONDS
    }

    private void Start()
    {
        if (m_sprite != null && m_sprite.animations != null)
        {
            SelectType(m_currType);
        }
    }

    public void SelectType(eType newType)
    {
        m_currType = newType;
        if(m_currType == eType.ZOLLARS)
        {
            m_sprite.PlayAnim("CurrencyIcon", 1);
        }
        else
        {
            m_sprite.PlayAnim("CurrencyIcon", 0);
        }
    }
}
