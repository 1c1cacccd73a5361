/*
 * Extension helpers for finding GameObjects by a slash-separated path, inactive ones included.
 * They also set texts, compute screen rectangles and forward click registration to
 * ScreenEventHelper. The Find methods run FindUnder over every transform below the roots or below
 * a given parent and compare each object's full path, built by GetFullPath from GetHierarchy, with
 * the wanted path. When nothing matches, they fall back to Unity's own lookup. FindSingle takes
 * the first result, and FindUnder orders results so that an exact relative path comes before a
 * deeper match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers
{
    /// <summary>
    /// GameObject lookups by path (inactive objects included), texts and click registration.
    /// </summary>
    public static class GOHelper
    {
        /// <summary>
        /// Every object of the loaded scenes whose path ends with the given path.
        /// </summary>
        public static IEnumerable<GameObject> Find(string path)
        {
            // Searches only the roots of the active scene; includeParent is true, so a path may
            // begin with a root's own name.
            var found = SceneManager.GetActiveScene().GetRootGameObjects()
                .SelectMany(root => FindUnder(root, path, true)).ToList();
            // When nothing matches, the list holds the result of GameObject.Find, which only sees
            // active objects and can be null.
            return found.Count > 0 ? found : new List<GameObject> { GameObject.Find(path) };
        }

        public static IEnumerable<GameObject> Find(GameObject parent, string path)
        {
            var found = FindUnder(parent, path, false).ToList();
            // The fallback goes through FindChild, which fails when the child is missing.
            return found.Count > 0 ? found : new List<GameObject> { parent.FindChild(path) };
        }

        public static GameObject FindSingle(string path)
        {
            return Find(path).First();
        }

        public static GameObject FindSingle(this GameObject parent, string path)
        {
            return Find(parent, path).First();
        }

        public static GameObject FindChild(this GameObject parent, string path)
        {
            // Transform.Find takes a slash path relative to the parent and also finds inactive
            // children. A missing child gives null, so reading .gameObject throws.
            return parent.transform.Find(path).gameObject;
        }

        public static IEnumerable<GameObject> GetChidren(this GameObject parent)
        {
            // ToList takes a snapshot of the children at the time of the call, so DestroyChildren
            // walks a fixed list.
            return parent.transform.Cast<Transform>().Select(t => t.gameObject).ToList();
        }

        /// <summary>
        /// The object itself, then its parents up to the root.
        /// </summary>
        public static IEnumerable<GameObject> GetHierarchy(this GameObject go)
        {
            for (var transform = go.transform; transform != null; transform = transform.parent)
                yield return transform.gameObject;
        }

        public static void DestroyChildren(this GameObject parent)
        {
            foreach (var child in parent.GetChidren())
                UnityEngine.Object.Destroy(child);
        }

        /// <summary>
        /// Sets the text of the object's InputField, or else of its Text.
        /// </summary>
        public static void SetText(this GameObject go, string text)
        {
            // An InputField takes precedence over a Text, so an object with both gets the field's
            // text set. With neither, GetComponent<Text> gives null and the assignment throws.
            var inputField = go.GetComponents<InputField>().FirstOrDefault();
            if (inputField != null)
                inputField.text = text;
            else
                go.GetComponent<Text>().text = text;
        }

        public static void SetChildText(this GameObject go, string text)
        {
            // The true argument includes inactive objects, and the search starts with the object
            // itself before its children.
            go.GetComponentInChildren<Text>(true).text = text;
        }

        public static Rect GetScreenRect(this GameObject go)
        {
            var transform = (RectTransform)go.transform;
            var width = transform.rect.width * transform.lossyScale.x;
            var height = transform.rect.height * transform.lossyScale.y;
            // Scales the rect by lossyScale and shifts it by the pivot. A 100x50 rect at scale 2
            // with pivot (0.5, 0.5) at position (400, 300) becomes 200x100 with its corner at
            // (300, 250).
            return new Rect(transform.position.x - width * transform.pivot.x, transform.position.y - height * transform.pivot.y, width, height);
        }

        public static string GetFullPath(this GameObject go)
        {
            // GetHierarchy runs from the object up to the root, so it is reversed here. Object B
            // under root A gives "/A/B".
            return string.Concat(go.GetHierarchy().Reverse().Select(g => "/" + g.name));
        }

        public static void OnClick(this GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            ScreenEventHelper.RegisterOnObjectClick(go, handler);
        }

        public static void OnDoubleClick(this GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            ScreenEventHelper.RegisterOnObjectDoubleClick(go, handler);
        }

        public static void OnLongClick(this GameObject go, Action<ControllerScreenEventArgs> handler)
        {
            ScreenEventHelper.RegisterOnObjectLongClick(go, handler);
        }

        /// <summary>
        /// Matches by the path relative to the parent's parent (includeParent) or to the parent; an
        /// exact relative path comes before a match deeper down.
        /// </summary>
        private static IEnumerable<GameObject> FindUnder(GameObject parent, string path, bool includeParent)
        {
            // The prefix is the full path of the level the match is measured from; its length is
            // cut off each candidate's full path. With includeParent and a root object, start is
            // null and the prefix length is 0.
            var start = includeParent ? parent.transform.parent : parent.transform;
            var prefixLength = start == null ? 0 : start.gameObject.GetFullPath().Length;
            // For example, take root UI with child Panel/Button. Find("Panel/Button") measures
            // from null, so "/UI/Panel/Button" matches by its ending. Find(UI, "Panel/Button")
            // cuts "/UI" (3 chars), giving "/Panel/Button", an exact match ranked 0. OrderBy is
            // stable, so matches of equal rank keep hierarchy order.
            return parent.GetComponentsInChildren<Transform>(true)
                .Where(t => includeParent || t != parent.transform)
                .Select(t => new { GameObject = t.gameObject, Relative = t.gameObject.GetFullPath().Substring(prefixLength) })
                .Where(found => found.Relative.EndsWith("/" + path))
                .OrderBy(found => found.Relative == "/" + path ? 0 : 1)
                .Select(found => found.GameObject);
        }
    }
}
