/*
 * On the server, shows each configured character message in order and completes only after their
 * combined lengths have passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CharacterMessageAction : TriggeredAction
{
    [SerializeField]
    private bool m_interrupt;
    [SerializeField]
    private CharacterMessageDefinition[] m_messages = new CharacterMessageDefinition[0];

    protected override void OnActivated()
    {
        Roost.Debug.Assert(ConnectionManager.Instance.IsServer);

        float waitDurationSeconds = 0;

        foreach (CharacterMessageDefinition message in m_messages)
        {
            if (message != null)
            {
                // Only the first non-null message carries the interrupt flag. First cannot throw
                // here, because the current message is itself non-null.
                GameManager.Instance.ShowCharacterMessage(message, m_interrupt && message == m_messages.First(item => item != null));
                // For example, messages of 2 s and 3 s make the action complete after 5 s. An
                // empty array or one holding only nulls completes after a zero-second wait.
                waitDurationSeconds += message.LengthSeconds;
            }
        }

        StartCoroutine(WaitToComplete(waitDurationSeconds));
    }

    System.Collections.IEnumerator WaitToComplete(float timeSeconds)
    {
        yield return new WaitForSeconds(timeSeconds);
        Complete();
    }
}
