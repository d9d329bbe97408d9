/*
 * Keyed object pools for VFX prefabs. At Start, ObjectPoolManager builds one pool per configured
 * id and then exposes itself through a static instance. GetPoolObject records each handed-out
 * object against its id so that ReturnObjectToPool can find the right pool from the object alone.
 * ObjectPool reuses returned objects first-in first-out and otherwise instantiates new ones, with
 * no size limit.
 */
using System.Collections.Generic;
using FENLEREN.Debugging;
using UnityEngine;

namespace Battleship.UI.VFX
{
    public class ObjectPoolManager : MonoBehaviour
    {
        [SerializeField] private ObjectPoolPair[] m_Pairs;

        Dictionary<string, ObjectPool> m_Pools;
        /// <summary>
        /// Maps each object currently handed out to its pool id; an entry is removed when the
        /// object is returned.
        /// </summary>
        Dictionary<GameObject, string> m_ObjectsInUse;

        static ObjectPoolManager m_Instance;

        void Start()
        {
            m_Pools = new Dictionary<string, ObjectPool>();
            m_ObjectsInUse = new Dictionary<GameObject, string>();
            for (int i = 0; i < m_Pairs.Length; ++i)
            {
                // With a duplicate id only the first pair's prefab gets a pool; later ones are
                // logged and skipped.
                if (m_Pools.ContainsKey(m_Pairs[i].id))
                    M.LogError(GetType().Name, "duplicated id in m_Pairs!");
                else
                {
                    ObjectPool pool = new ObjectPool(m_Pairs[i].prefab);
                    m_Pools.Add(m_Pairs[i].id, pool);
                }
            }

            // Set last, so the static methods throw NullReferenceException if called before Start
            // has run.
            m_Instance = this;
        }

        public static GameObject GetPoolObject(string id, Transform rt, bool forceNew = false)
        {
            // An unknown id returns null and records nothing.
            if (m_Instance.m_Pools.ContainsKey(id))
            {
                GameObject obj = m_Instance.m_Pools[id].GetPoolObject(rt, forceNew);
                m_Instance.m_ObjectsInUse.Add(obj, id);
                return obj;
            }
            return null;
        }

        /// <summary>
        /// An object not obtained through GetPoolObject, or returned twice, makes the dictionary
        /// lookup throw KeyNotFoundException.
        /// </summary>
        public static void ReturnObjectToPool(GameObject obj)
        {
            string id = m_Instance._GetUsedObjectId(obj);
            m_Instance.m_Pools[id].ReturnObjectToPool(obj);
        }

        string _GetUsedObjectId(GameObject obj)
        {
            string id = m_ObjectsInUse[obj];
            m_ObjectsInUse.Remove(obj);
            return id;
        }
    }

    public class ObjectPool
    {
        Queue<GameObject> m_Pool;
        GameObject m_Prefab;

        public ObjectPool(GameObject o)
        {
            m_Prefab = o;
            m_Pool = new Queue<GameObject>();
        }

        public GameObject GetPoolObject(Transform rt, bool forceNew)
        {
            // forceNew bypasses the queue and leaves the queued objects where they are.
            if (m_Pool.Count == 0 | forceNew)
                return _CreateNewPoolObject(rt);
            else
            {
                GameObject obj = m_Pool.Dequeue();
                // One-argument SetParent keeps the world position. A reused object is not reset or
                // activated here.
                obj.transform.SetParent(rt);
                return obj;
            }
        }

        GameObject _CreateNewPoolObject(Transform rt)
        {
            GameObject newObj = Object.Instantiate<GameObject>(m_Prefab, rt);
            return newObj;
        }

        /// <summary>
        /// The object is only queued: it is not deactivated or reparented here, so it stays where
        /// it is until it is handed out again.
        /// </summary>
        public void ReturnObjectToPool(GameObject obj)
        {
            m_Pool.Enqueue(obj);
        }
    }
}
