/*
 * Pools WCase objects behind a static Instance that is set in Awake, so GetWCase and ReturnCase
 * need that Awake to have run first. GetWCase reactivates and clears a pooled case, or
 * instantiates the prefab under the factory. ReturnCase hides and reparents any case, pushing
 * waffle cases back onto the stack and destroying the others.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Editor.Global
{
    public class CaseFactory : MonoBehaviour
    {
        public static CaseFactory Instance;

        [SerializeField] private WCase casePrefab;

        Stack<WCase> wCases;
        private void Awake()
        {
            // A second factory destroys its own game object at once, so Instance keeps the first
            // one.
            if (Instance != null)
            {
                DestroyImmediate(this.gameObject);
                return;
            }
            Instance = this;

            wCases = new Stack<WCase>();
        }

        public static WCase GetWCase()
        {
            if (Instance.wCases.Count > 0){
                WCase c = Instance.wCases.Pop();
                c.gameObject.SetActive(true);
                // Only reused cases are cleared; a fresh prefab instance starts from the prefab's
                // state.
                c.Clear();
                return c;
            }

            WCase wcase = Instantiate(Instance.casePrefab);
            wcase.transform.SetParent(Instance.transform);
            wcase.transform.localScale = Vector3.one;

            return wcase;
        }

        public static void ReturnCase(Case c)
        {
            c.gameObject.SetActive(false);
            c.transform.SetParent(Instance.transform);
            c.transform.localScale = Vector3.one;
            if (c.GetCaseType() == Case.CaseType.WAFFLE){
                // The Contains check stops a case returned twice from being pushed twice and later
                // handed to two callers.
                if (!Instance.wCases.Contains(c as WCase)){ Instance.wCases.Push(c as WCase); }
            }
            else{
                Destroy(c);
            }
        }
    }
}
