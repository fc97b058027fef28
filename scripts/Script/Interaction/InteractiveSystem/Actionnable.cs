using System;

namespace Script.Interaction.InteractiveSystem
{
    [Serializable]
    public abstract class Actionnable<T> : GeneralActionnable where T : IComparable<T>
    {
        protected bool m_isOverridden;

        protected T m_overrideValue;

        /***
             * This method is used to read the the current value of the actionnable
             * It is used to check if the actionnable is in the correct state
             * @return the current value of the actionnable
             */
        public abstract T ReadState();

        /***
         * This function is used to set the state of the actionnable
         * @param newValue the new value of the actionnable
         */
        public abstract void SetState(T newValue);
        
        /***
         * This function is used to get the label of the actionnable state
         * @param state the value of the actionnable that we want to get the label
         * @return the label of the actionnable state
        */
        public abstract string GetStateLabel(T state);

        /***
         * This function is used to force the state of the actionnable
         * @param status true if we want to force the state of the actionnable
         *             to the new value
         * @param newValue the forced value of the actionnable
         */
        public virtual void ForceState(bool status, T newValue)
        {
            // The override value is stored even when status is false, but it is applied only when
            // status is true.
            m_isOverridden = status;
            m_overrideValue = newValue;

            if (m_isOverridden)
            {
                SetState(newValue);
            }
        }
    }
}
