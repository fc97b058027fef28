/*
 * Builds a short rich-text info block for a selected viewpoint: SetPov stores the viewpoint and
 * its room, and DisplayInfo then lists the room's best project floor, the room name and the
 * viewpoint name with ".loc" removed.
 */
using System.Text;
using Script.Interaction.SelectionSystem;
using Script.POI;
using VS.Interaction.SelectionSystem;

namespace Script.Pov.IO
{
    public class PoVSelectionWithHand : DefaultSelectionnable, IInfoable
    {
        private VsPOI m_pov;
        private PremiseBehaviour m_room;

        public void SetPov(VsPOI pov)
        {
            // A null viewpoint leaves the viewpoint and room from any earlier call unchanged.
            if (pov == null)
                return;
            m_pov = pov;
            m_room = m_pov.Room;
        }

        public string DisplayInfo()
        {
            var builder = new StringBuilder(250);

            builder.AppendLine("<b>INFORMATIONS UHD:</b>");
            builder.AppendLine();

            if (m_room)
            {
                var floor = m_room.GetBestProjectFloor();
                if (floor)
                    builder.AppendLine($"- Plancher: {floor.Name}");
            }

            if (m_room)
                builder.AppendLine($"- Local:{m_room.name}");

            builder.AppendLine($"- UHD:{m_pov.Name.Replace(".loc", "")}");

            return builder.ToString();
        }
    }
}
