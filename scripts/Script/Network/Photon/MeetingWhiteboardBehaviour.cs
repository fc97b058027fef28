/*
 * Draws whiteboard strokes received from other players and sends local strokes to them. Incoming
 * strokes are queued by the RPC handler and drawn by Update within a time budget each frame.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Script.Network.Photon
{
    public class MeetingWhiteboardBehaviour : WhiteBoardBehaviour
    {
        private Queue<WhiteboardStroke> m_pileOfStrokesToDraw = new Queue<WhiteboardStroke>();

        private PhotonView m_photonView;

        private void Start()
        {
            m_photonView = PhotonView.Get(this);
        }

        private void Update()
        {
            int modifications = 0;
            TimeSpan timer;
            // Drawing stops after 10 ms per frame, and the rest of the queue waits for the next
            // frame. The time is checked after each stroke, so a non-empty queue always draws at
            // least one stroke.
            TimeSpan maxAllowedTimeForUpdate = new TimeSpan(0, 0, 0, 0, 10);

            DateTime t = DateTime.Now;
            timer = new TimeSpan(t.Ticks);
            while (true)
            {
                if (m_pileOfStrokesToDraw.Count > 0)
                {
                    WhiteboardStroke currentStroke;
                    currentStroke = m_pileOfStrokesToDraw.Dequeue();
                    WhiteboardStroke s = currentStroke;
                    Color color = byteColorIndex.ByteToColor(s.color);
                    // Each stroke stamps a circle at its end point and then passes start, end,
                    // scale and color to CalculateRoute.
                    SetCirclePixels((int)s.end.x, (int)s.end.y, s.scale, color);
                    CalculateRoute(s.start, s.end, s.scale, color);
                    modifications++;
                }

                if (m_pileOfStrokesToDraw.Count <= 0)
                {
                    break;
                }

                t = DateTime.Now;
                if (new TimeSpan(t.Ticks) - timer >= maxAllowedTimeForUpdate)
                {
                    break;
                }
            }

            if (modifications > 0)
            {
                // Uploads the texture once per frame, and only when at least one stroke was drawn.
                m_texture.Apply();
            }
        }

        protected override void SendViaPhoton()
        {
            base.SendViaPhoton();
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                // OthersBuffered also delivers the strokes to players who join the room later.
                m_photonView.RPC(nameof(WhiteboardStrokesViaPhoton), RpcTarget.OthersBuffered, pileOfOutgoingStrokes.ToArray());
            }
        }

        [PunRPC]
        public void WhiteboardStrokesViaPhoton(WhiteboardStroke[] pileOfIncomingStrokes, PhotonMessageInfo info)
        {
            // Only queues the strokes. Drawing happens in Update, which spreads a large batch over
            // several frames.
            foreach (WhiteboardStroke stroke in pileOfIncomingStrokes)
            {
                m_pileOfStrokesToDraw.Enqueue(stroke);
            }
        }
    }
}
