/*
 * Shows a tutorial hint: a text box and a pointer placed beside a named scene object, over a
 * blocker that hides the hint and runs a callback when clicked. Instance finds or creates the
 * canvas, Show positions and fills the hint, and Blocker_Click ends it. Object lookup walks every
 * object in the active scene and matches on the end of its full path. Positions are in screen
 * pixels, and above or below an object the text is kept within the screen width.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Assets.Scripts.UnityHelpers;

public class TutorialController : MonoBehaviour
{
    bool _initialized;
    GameObject _enabledContainer;
    GameObject _pointer;
    GameObject _textContainer;
    Action _callback;

    public static TutorialController Instance
    {
        get
        {
            // The TutorialCanvas prefab is loaded from Resources only when none exists in the
            // scene; the second lookup returns the existing or the new one.
            var tutorialController = FindObjectOfType<TutorialController>();
            if (tutorialController == null)
            {
                var prefab = Resources.Load<GameObject>("Windows/TutorialCanvas");
                var obj = Instantiate(prefab);
                obj.GetComponent<TutorialController>().Initialize();
            }
            
            return FindObjectOfType<TutorialController>();
        }
    }

    void Awake()
    {
        Initialize();
    }

    public void Show(string forObjectName, string text, Action callback)
    {
        _enabledContainer.SetActive(true);
        RepositionText(forObjectName);
        _textContainer.SetChildText(text);
        // The callback is kept until the blocker is clicked; a second Show before then replaces
        // it.
        _callback = callback;
    }

    float GetTotalDistanceBetweenTextAndPointer()
    {
        // The gap between the pointer and the text is 15 units times the canvas's vertical scale,
        // so at scale 2 it is 30.
        return 15 * gameObject.transform.localScale.y;
    }

    IEnumerable<GameObject> GetAllGameObjects()
    {
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            foreach (var go in GetChildren(root))
                yield return go;
    }

    IEnumerable<GameObject> GetChildren(GameObject parent)
    {
        yield return parent.gameObject;
        foreach (var child in parent.GetChidren())
            foreach (var childOfchild in GetChildren(child.gameObject))
                yield return childOfchild;


    }

    GameObject FindGO(string path)
    {
        foreach (var go in GetAllGameObjects())
        {
            // Suffix match on the full path, so the first object in depth-first order whose path
            // ends with the given text wins. Roots are taken in scene order and each parent comes
            // before its children.
            if (go.GetFullPath().EndsWith(path)) return go;
        }

        return null;
    }

    void RepositionText(string forObjectName)
    {
        if (string.IsNullOrEmpty(forObjectName))
        {
            _pointer.SetActive(false);
            ((RectTransform)_textContainer.transform).position = new Vector2(Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 2);
            return;
        }

        var obj = FindGO(forObjectName);
        // An unknown name leaves the text and pointer where they were, although the hint is
        // already active.
        if (obj == null) return;

        var objectRect = obj.GetScreenRect();
        _pointer.SetActive(true);

        var textContainerRect = _textContainer.GetScreenRect();
        var pointerRect = _pointer.GetScreenRect();

        var totalHeight = textContainerRect.height + pointerRect.height + GetTotalDistanceBetweenTextAndPointer();
        // Screen y grows upward, so objectRect.y is the space below the object. Example: text 80
        // high, pointer 20 and gap 15 give 115. An object at y 200 then puts the text center at
        // 200 − 15 − 40 − 20 = 125 and the pointer center at 200 − 7.5 − 10 = 182.5.
        if (objectRect.y > totalHeight) //there is enough space from bottom
        {
            ((RectTransform)_textContainer.transform).position = new Vector2(KeepObjectInScreenHorizontally(textContainerRect.width, objectRect.x + objectRect.width / 2), objectRect.y - GetTotalDistanceBetweenTextAndPointer() - textContainerRect.height / 2 - pointerRect.height);
            ((RectTransform)_pointer.transform).position = new Vector2(KeepObjectInScreenHorizontally(pointerRect.width, objectRect.x + objectRect.width / 2), objectRect.y - GetTotalDistanceBetweenTextAndPointer() / 2 - pointerRect.height / 2);
            _pointer.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else if (Camera.main.pixelHeight - objectRect.yMax > totalHeight) //there is enough space from top
        {
            ((RectTransform)_textContainer.transform).position = new Vector2(KeepObjectInScreenHorizontally(textContainerRect.width, objectRect.x + objectRect.width / 2), objectRect.y + objectRect.height + GetTotalDistanceBetweenTextAndPointer() + textContainerRect.height / 2 + pointerRect.height);
            ((RectTransform)_pointer.transform).position = new Vector2(KeepObjectInScreenHorizontally(pointerRect.width, objectRect.x + objectRect.width / 2), objectRect.y + objectRect.height + GetTotalDistanceBetweenTextAndPointer() / 2 + pointerRect.height / 2);
            _pointer.transform.rotation = Quaternion.Euler(0, 0, 180);
        }
        else //left of the object
        {
            ((RectTransform)_textContainer.transform).position = new Vector2(objectRect.x - pointerRect.height - GetTotalDistanceBetweenTextAndPointer() - textContainerRect.width / 2, objectRect.center.y);
            ((RectTransform)_pointer.transform).position = new Vector2(objectRect.x - pointerRect.height / 2 - GetTotalDistanceBetweenTextAndPointer() / 2, objectRect.center.y);
            _pointer.transform.rotation = Quaternion.Euler(0, 0, 270);
        }

        Canvas.ForceUpdateCanvases();


    }

    float KeepObjectInScreenHorizontally(float xSize, float xCoordinate)
    {
        // Clamps a center x so an item xSize wide stays on screen: width 300 at x 100 becomes 150,
        // and on a 1920-wide screen x 1850 becomes 1770.
        if (xCoordinate < xSize / 2)
            return xSize / 2;

        if (xCoordinate + xSize / 2 > Camera.main.pixelWidth)
            return Camera.main.pixelWidth - xSize / 2;

        return xCoordinate;
    }

    void Initialize()
    {
        // Initialize runs from both Awake and Instance; the flag stops the blocker click handler
        // from being added twice.
        if (_initialized) return;
        _initialized = true;
        _enabledContainer = transform.Find("EnabledContainer").gameObject;
        _pointer = _enabledContainer.transform.Find("Pointer").gameObject;
        _textContainer = _enabledContainer.transform.Find("TextContainer").gameObject;

        _enabledContainer.FindChild("TutorialBlocker").OnClick(Blocker_Click);
        _enabledContainer.SetActive(false);
    }

    void Blocker_Click(ControllerScreenEventArgs args)
    {
        _enabledContainer.SetActive(false);

        if(_callback != null)
        {
            // The field is cleared before the call, so a callback that calls Show again keeps its
            // new callback.
            var callback = _callback;
            _callback = null;
            callback();
        }
    }
}
