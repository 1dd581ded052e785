/*
 * Holds the state of one spider's line. It turns each GetHit result into a vertical segment from
 * the anchor down to the clamped hit height, and skips LineRenderer writes when nothing moved.
 */
using Photon.Pun;
using UnityEngine;

namespace DangerWarning
{
    internal sealed class SpiderLineRecord
    {
        public Spider Spider;
        public LineRenderer Line;
        public Transform Top;
        public bool Visible;

        private readonly float _castRadius;
        private readonly float _castDistance;
        private Vector3 _topPosition;
        private bool _topPositionWritten;
        /// <summary>
        /// NaN never compares equal, so the first hit can never take the unchanged-state early
        /// exit.
        /// </summary>
        private float _lastBottomY = float.NaN;

        public SpiderLineRecord(Spider spider, LineRenderer line, Transform top, float castRadius, float castDistance)
        {
            Spider = spider;
            Line = line;
            Top = top;
            _castRadius = castRadius;
            _castDistance = castDistance;
        }

        public void Apply(RaycastHit hit)
        {
            LineRenderer line = Line;
            if (line == null) return;

            // A hit without a collider hides the line and clears the cached height, so the next
            // real hit redraws in full.
            if (hit.collider == null)
            {
                if (Visible)
                {
                    Visible = false;
                    _lastBottomY = float.NaN;
                }
                if (line.enabled) line.enabled = false;
                return;
            }

            Transform top = Top;
            if (top == null) return;

            Vector3 topPos = top.position;
            // Example: anchor at y=10, hit at y=3 and castRadius 0.5 give 2.5. The line is then
            // limited to at most 9.5, keeping it at least 0.5 long. With castDistance 5 it is also
            // limited to at least 5, so the result here is 5.
            float bottomY = hit.point.y - _castRadius;
            if (bottomY > topPos.y - 0.5f) bottomY = topPos.y - 0.5f;
            if (bottomY < topPos.y - _castDistance) bottomY = topPos.y - _castDistance;

            // Nothing changed since the last frame, so nothing is written.
            if (Visible && _lastBottomY == bottomY && _topPosition == topPos) return;
            Visible = true;
            _lastBottomY = bottomY;

            // Point 0 is written only when the anchor has moved. Point 1 is always rewritten
            // because it shares the anchor's x and z.
            if (!_topPositionWritten || _topPosition != topPos)
            {
                line.SetPosition(0, topPos);
                _topPosition = topPos;
                _topPositionWritten = true;
            }
            line.SetPosition(1, new Vector3(topPos.x, bottomY, topPos.z));
            if (!line.enabled) line.enabled = true;
        }
    }
}
