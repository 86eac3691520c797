// The game's own addition to its copy of the EZ GUI library: a press on a UIButton, UIRadioBtn or
// UIListButton whose m_clickResponder is set calls OnUIButtonPressed(m_buttonId) on it.
public interface IUIButtonResponder
{
	void OnUIButtonPressed(int buttonID);
}
