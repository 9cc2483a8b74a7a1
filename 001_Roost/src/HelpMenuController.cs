/*
 * Controls the help panel: after the base update, it calls the close callback given at
 * construction whenever MenuClose was pressed that frame.
 */
using Roost;
using System;


public class HelpMenuController : PanelController
{
    private Action m_onClose;

    public HelpMenuController(Panel helpPanel, Action onClose) :
        base(helpPanel)
    {
        m_onClose = onClose;
    }

    protected override void UpdateController()
    {
        base.UpdateController();

        if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed)
        {
            m_onClose();
        }
    }
}
