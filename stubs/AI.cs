// Stand-in for Unity's navigation (UnityEngine.AI), for the game scripts in src/ to run here: the
// walkable surface is the ground plane y = 0 and every path is a straight line.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3? destination;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool pathPending { get { return false; } }
        public Vector3 velocity { get; private set; }

        public float remainingDistance
        {
            get { return destination == null ? 0f : Vector3.Distance(transform.position, destination.Value); }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        /// <summary>Walks straight toward the destination at speed, stopping on it.</summary>
        void Update()
        {
            velocity = Vector3.zero;
            if (isStopped || destination == null) return;

            Vector3 toGo = destination.Value - transform.position;
            float step = speed * Time.deltaTime;
            Vector3 move = toGo.magnitude <= step ? toGo : toGo.normalized * step;
            transform.position = transform.position + move;
            velocity = move / Time.deltaTime;
            if (updateRotation && (move.x != 0f || move.z != 0f))
            {
                transform.rotation = Quaternion.LookRotation(new Vector3(move.x, 0f, move.z));
            }
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Finds the ground point straight below or above, if it is within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
