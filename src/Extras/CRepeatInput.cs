namespace DALRIREN.Extras
{
    /// <summary>
    /// Turns a pair of held buttons into steps: a press steps once at once, a held button steps
    /// again after the first delay and then every repeat delay.
    /// </summary>
    class CRepeatInput
    {
        public enum ERepeatState
        {
            None,
            Decrease,
            Increase
        }

        float m_FirstDelay;
        float m_RepeatDelay;
        float m_Timer;
        ERepeatState m_Held;
        bool m_LockedOut;

        public CRepeatInput(float firstDelay, float repeatDelay)
        {
            m_FirstDelay = firstDelay;
            m_RepeatDelay = repeatDelay;
            m_Held = ERepeatState.None;
        }

        /// <summary>
        /// Decrease wins when both buttons are held.
        /// </summary>
        public ERepeatState Update(float elapsedTime, bool decreaseHeld, bool increaseHeld)
        {
            ERepeatState held = decreaseHeld ? ERepeatState.Decrease : (increaseHeld ? ERepeatState.Increase : ERepeatState.None);

            // Locked out until both buttons are up.
            if (m_LockedOut)
            {
                m_LockedOut = held != ERepeatState.None;
                return ERepeatState.None;
            }

            // A new press (or a change of direction) steps at once and starts the first delay.
            if (held != m_Held)
            {
                m_Held = held;
                m_Timer = m_FirstDelay;
                return held;
            }

            if (held == ERepeatState.None)
                return ERepeatState.None;

            m_Timer -= elapsedTime;
            if (m_Timer > 0)
                return ERepeatState.None;

            m_Timer += m_RepeatDelay;
            return held;
        }

        /// <summary>
        /// A button already held gives nothing until it is released.
        /// </summary>
        public void LockOut()
        {
            m_LockedOut = true;
            m_Held = ERepeatState.None;
        }
    }
}
