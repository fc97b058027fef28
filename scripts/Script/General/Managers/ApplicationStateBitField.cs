/*
 * Keeps a combination of ApplicationStateFlags in one field. GetState is true only when every bit
 * of the given flag is set, so a zero flag always reads true.
 */
namespace Script.General.Managers
{
	public class ApplicationStateBitField
	{
		#region Public Method

		public bool GetState(ApplicationStateFlags  flag) => (m_bitfield & flag)== flag;

		public void SetState(ApplicationStateFlags flag, bool state)
		{
			if (state) {
				m_bitfield |= flag;
			} else {
				m_bitfield &= ~flag;
			}
		}
		#endregion

		#region Private Fields

		ApplicationStateFlags m_bitfield;

		#endregion
	}
}
