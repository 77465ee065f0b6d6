// Stand-in for the Unity engine's frame loop, which the example drives a frame at a time. Not
// Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame: Start for new scripts, the bodies move, collisions are sent, Update,
    /// coroutines, LateUpdate, then the destroys that are due. A script's exception is logged and
    /// the frame goes on.
    /// </summary>
    public static class PlayerLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(Object target, float time)> destroys = new List<(Object, float)>();
        static List<(MonoBehaviour owner, IEnumerator routine, float time)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void RunFrame()
        {
            Time.time += Time.deltaTime;
            // Scripts made by another script's Start also start in this frame.
            List<MonoBehaviour> fresh;
            while ((fresh = scripts().Where(s => !s.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour script in fresh)
                {
                    script.started = true;
                    send(script, "Start");
                }
            }
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body.constraints != RigidbodyConstraints2D.FreezePosition)
                {
                    body.transform.position += (Vector3)body.velocity * Time.deltaTime;
                }
                body.transform.Rotate(new Vector3(0, 0, body.angularVelocity * Time.deltaTime));
            }
            collide();
            sendAll("Update");
            foreach (var coroutine in coroutines.Where(c => c.time <= Time.time).ToList())
            {
                coroutines.Remove(coroutine);
                // A coroutine whose object has been deactivated still resumes here, whereas Unity
                // stops an object's coroutines when the object is deactivated.
                if (coroutine.owner != null)
                {
                    resume(coroutine.owner, coroutine.routine);
                }
            }
            sendAll("LateUpdate");
            // Only GameObjects are removed; a component passed to Destroy stays on its object,
            // unlike Unity, which removes that component.
            foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(due);
                (due.target as GameObject)?.destroy();
            }
            Input.keysDown.Clear();
        }

        internal static void resume(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                {
                    coroutines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        // A scene load clears what the old scene's colliders touched.
        internal static void clear()
        {
            touching.Clear();
            Physics2D.ignored.Clear();
        }

        static IEnumerable<MonoBehaviour> scripts() => Object.FindObjectsOfType<MonoBehaviour>();

        static void sendAll(string message)
        {
            foreach (MonoBehaviour script in scripts().Where(s => s.started).ToList())
            {
                if (script != null)
                {
                    send(script, message);
                }
            }
        }

        static void send(MonoBehaviour script, string message, params object[] args)
        {
            try
            {
                script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        // Colliders that come to overlap, and are not ignored, get the trigger message when either is
        // a trigger, else the collision message, on every script of both objects.
        static void collide()
        {
            // Any two enabled colliders that overlap get messages here, even when neither has a
            // Rigidbody2D, unlike Unity, which sends contact messages only when at least one of
            // the pair has one.
            var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    float reach = (Mathf.Abs(a.transform.localScale.x) + Mathf.Abs(b.transform.localScale.x)) / 2;
                    Vector3 apart = a.transform.position - b.transform.position;
                    if (apart.x * apart.x + apart.y * apart.y >= reach * reach || Physics2D.ignored.Contains((a, b)))
                    {
                        continue;
                    }
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    foreach (var (self, other) in new[] { (a, b), (b, a) })
                    {
                        object argument = trigger ? other : new Collision2D { gameObject = other.gameObject };
                        foreach (MonoBehaviour script in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                        {
                            send(script, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", argument);
                        }
                    }
                }
            }
            touching = now;
        }
    }
}
