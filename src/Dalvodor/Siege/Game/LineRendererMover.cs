/*
 * Keeps a LineRenderer's points attached to moving transforms. AddPosition registers an anchor and
 * its first point, and Update moves point i to anchor i raised by verticleOffset; an anchor at (2,
 * 0, 5) with offset 1 gives (2, 1, 5).
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public class LineRendererMover : MonoBehaviour
    {
        protected LineRenderer lr;
        public List<Transform> positions = new List<Transform>();
        public float verticleOffset = 1f;

        public virtual void Awake()
        {
            lr = GetComponent<LineRenderer>();
        }

        public void AddPosition(int positionIndex, Transform positionAnchor, Vector3 startingPosition)
        {
            positions.Add(positionAnchor);
            lr.SetPosition(positionIndex, startingPosition);
        }

        public void SetMaxPositions(int positionCount)
        {
            lr.positionCount = positionCount;
        }

        public virtual void Update()
        {
            for (int i = 0; i < positions.Count; i++)
            {
                // Destroyed anchors compare equal to null, so their point stays where it last was.
                if(positions[i] != null)
                    lr.SetPosition(i, positions[i].position + verticleOffset * Vector3.up);
            }
        }
    }
}
