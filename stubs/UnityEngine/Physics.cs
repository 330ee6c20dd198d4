// Stand-in for the Unity engine: Physics (ray and sphere queries against collider bounds, the
// per-frame step that moves rigidbodies and sends trigger and collision messages).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        // A pair of colliders found overlapping in the last step.
        private class Contact
        {
            public Collider mA;
            public Collider mB;
            public bool mIsTrigger;
        }

        private static readonly Vector3 kGravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<long> mIgnoredPairs = new HashSet<long>();
        private static Dictionary<long, Contact> mContacts = new Dictionary<long, Contact>();

        /// <summary>
        /// Gravity is fixed here and has no setter; Unity's Physics.gravity can be assigned.
        /// </summary>
        public static Vector3 gravity
        {
            get { return kGravity; }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float nearest = maxDistance;
            foreach (Collider collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                if (collider.IntersectRay(ray, nearest, out distance) && (!found || distance < nearest))
                {
                    found = true;
                    nearest = distance;
                    hitInfo = new RaycastHit(collider, ray.GetPoint(distance));
                }
            }
            return found;
        }

        // Every enabled collider on the layers whose bounds come within radius of position.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> result = new List<Collider>();
            float radiusSquared = radius * radius;
            foreach (Collider collider in LiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (collider.bounds.SqrDistance(position) <= radiusSquared)
                {
                    result.Add(collider);
                }
            }
            return result.ToArray();
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            long key = PairKey(collider1, collider2);
            if (ignore)
            {
                mIgnoredPairs.Add(key);
                mContacts.Remove(key);
            }
            else
            {
                mIgnoredPairs.Remove(key);
            }
        }

        // Called once a frame by the engine loop: moves non-kinematic rigidbodies, then compares
        // collider bounds pair by pair. A pair with a trigger in it sends OnTriggerEnter/Stay/Exit;
        // two solid colliders with a Rigidbody between them send OnCollisionEnter/Exit. Both sides
        // receive the message with the other collider. A collider that is disabled, deactivated
        // or destroyed while touching sends no exit, as in Unity.
        internal static void Simulate(float deltaTime)
        {
            // Unity steps physics on its fixed timestep, zero or more times a frame. This stub
            // steps once with the frame's deltaTime.
            if (deltaTime > 0f)
            {
                foreach (Rigidbody body in (Rigidbody[])Object.FindObjectsOfType(typeof(Rigidbody)))
                {
                    body.Step(deltaTime);
                }
            }

            List<Collider> colliders = LiveColliders();
            int count = colliders.Count;
            Bounds[] bounds = new Bounds[count];
            Rigidbody[] bodies = new Rigidbody[count];
            for (int i = 0; i < count; i++)
            {
                bounds[i] = colliders[i].bounds;
                bodies[i] = colliders[i].AttachedRigidbody();
            }

            Dictionary<long, Contact> current = new Dictionary<long, Contact>();
            for (int i = 0; i < count; i++)
            {
                Collider a = colliders[i];
                for (int j = i + 1; j < count; j++)
                {
                    Collider b = colliders[j];
                    bool isTrigger = a.isTrigger || b.isTrigger;
                    // A pair with a trigger in it goes on to the bounds test even when neither
                    // side has a Rigidbody; Unity sends trigger messages only when one side has a
                    // Rigidbody.
                    if (!isTrigger && bodies[i] == null && bodies[j] == null)
                    {
                        continue;
                    }
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j]))
                    {
                        continue;
                    }
                    if (!bounds[i].Intersects(bounds[j]))
                    {
                        continue;
                    }
                    long key = PairKey(a, b);
                    if (mIgnoredPairs.Contains(key))
                    {
                        continue;
                    }
                    Contact contact = new Contact();
                    contact.mA = a;
                    contact.mB = b;
                    contact.mIsTrigger = isTrigger;
                    current[key] = contact;
                }
            }

            List<KeyValuePair<string, Contact>> messages = new List<KeyValuePair<string, Contact>>();
            foreach (KeyValuePair<long, Contact> entry in current)
            {
                Contact contact = entry.Value;
                Contact previous;
                if (mContacts.TryGetValue(entry.Key, out previous) && previous.mIsTrigger == contact.mIsTrigger)
                {
                    // Unlike Unity, a solid pair that stays in contact sends no OnCollisionStay.
                    if (contact.mIsTrigger)
                    {
                        messages.Add(new KeyValuePair<string, Contact>("OnTriggerStay", contact));
                    }
                }
                else
                {
                    messages.Add(new KeyValuePair<string, Contact>(contact.mIsTrigger ? "OnTriggerEnter" : "OnCollisionEnter", contact));
                }
            }
            foreach (KeyValuePair<long, Contact> entry in mContacts)
            {
                Contact contact = entry.Value;
                if (current.ContainsKey(entry.Key) || !IsLive(contact.mA) || !IsLive(contact.mB))
                {
                    continue;
                }
                messages.Add(new KeyValuePair<string, Contact>(contact.mIsTrigger ? "OnTriggerExit" : "OnCollisionExit", contact));
            }
            mContacts = current;

            foreach (KeyValuePair<string, Contact> message in messages)
            {
                Send(message.Key, message.Value.mA, message.Value.mB, message.Value.mIsTrigger);
                Send(message.Key, message.Value.mB, message.Value.mA, message.Value.mIsTrigger);
            }
        }

        private static void Send(string message, Collider receiver, Collider other, bool isTrigger)
        {
            // An earlier message this step may have destroyed either side.
            if (receiver == null || other == null)
            {
                return;
            }
            object argument = isTrigger ? (object)other : new Collision(other);
            // Only the collider's own object receives the message; Unity also sends it to the
            // object of the Rigidbody the collider is attached to.
            receiver.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }

        private static bool IsLive(Collider collider)
        {
            return collider != null && collider.enabled && collider.gameObject.activeInHierarchy;
        }

        // The enabled colliders of active objects.
        private static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider collider in (Collider[])Object.FindObjectsOfType(typeof(Collider)))
            {
                if (collider.enabled)
                {
                    result.Add(collider);
                }
            }
            return result;
        }

        private static long PairKey(Collider a, Collider b)
        {
            int idA = a.GetInstanceID();
            int idB = b.GetInstanceID();
            if (idA > idB)
            {
                int swap = idA;
                idA = idB;
                idB = swap;
            }
            return ((long)idA << 32) | (uint)idB;
        }
    }
}
