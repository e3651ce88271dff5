// Stand-in for S1API's phone app base class: the mod overrides it; PhoneAppHost builds and opens it.
using UnityEngine;
using S1API.UI;
using UnityEngine.UI;

namespace S1API.PhoneApp;

public abstract class PhoneApp
{
    public enum EOrientation { Horizontal, Vertical }

    private bool _open;

    protected abstract string AppName { get; }
    protected abstract string AppTitle { get; }
    protected abstract string IconLabel { get; }
    protected abstract string IconFileName { get; }
    protected virtual Sprite IconSprite => null;
    protected virtual EOrientation Orientation => EOrientation.Horizontal;

    // The app's UI root under the phone's AppsCanvas (for tests to find the UI).
    public GameObject Container { get; private set; }

    protected abstract void OnCreatedUI(GameObject container);
    protected virtual void OnDestroyed() { }
    protected bool IsOpen() { return _open; }

    internal void Build(Transform appsCanvas, Transform homeScreen)
    {
        RectTransform c = UIFactory.NewRect(AppName, appsCanvas);
        UIFactory.Stretch(c);
        Container = c.gameObject;
        SetOpen(false);
        OnCreatedUI(Container);

        RectTransform icon = UIFactory.NewRect(AppName + "_Icon", homeScreen);
        icon.gameObject.AddComponent<Image>().sprite = IconSprite;
        UIFactory.Text("Label", IconLabel, icon, 14, TextAnchor.LowerCenter);
    }

    internal void SetOpen(bool open)
    {
        _open = open;
        if (Container != null) Container.SetActive(open);
    }

    internal void Destroyed() { OnDestroyed(); }
}
