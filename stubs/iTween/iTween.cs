// Stands in for the iTween tweening library: each tween is a component on the tweened object, run frame by frame.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only three of iTween's ease types exist here.
    /// </summary>
    public enum EaseType { easeOutQuad, easeInExpo, easeOutExpo }

    enum Kind { Move, Value, PunchScale }
    Kind kind;
    Hashtable args;
    float time, delay, elapsed, fromF, toF;
    Vector3 fromV, toV;
    EaseType ease;
    bool started, done, isLocal;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, Kind.Move, args);
    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, Kind.Value, args);
    public static void PunchScale(GameObject target, Vector3 amount, float time) => Launch(target, Kind.PunchScale, Hash("amount", amount, "time", time));

    // A new tween of the same kind replaces the running one, unless it asks for exactly the same (then the running one goes on).
    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (old.done || old.kind != kind) continue;
            if (SameArgs(old.args, args)) return;
            old.done = true;
            Destroy(old);
        }
        iTween t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = args;
        // Only "time" sets the length; iTween also accepts a "speed" from which it derives the
        // time.
        t.time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        t.delay = args.ContainsKey("delay") ? System.Convert.ToSingle(args["delay"]) : 0f;
        // An ease type given by name is ignored here and the default is used, while iTween also
        // parses it from a string.
        t.ease = args["easetype"] is EaseType e ? e : EaseType.easeOutExpo;
        t.isLocal = args["islocal"] is bool b && b;
    }

    static bool SameArgs(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count) return false;
        foreach (DictionaryEntry kv in a)
            if (!b.ContainsKey(kv.Key) || !Equals(kv.Value, b[kv.Key])) return false;
        return true;
    }

    void Update()
    {
        if (done) return;
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!started) Begin();
        float t = time <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / time);
        Apply(t);
        if (t < 1f) return;
        done = true;
        Destroy(this);
        Send("oncomplete", args["oncompleteparams"]);
    }

    void Begin()
    {
        started = true;
        if (kind == Kind.Move)
        {
            fromV = isLocal ? transform.localPosition : transform.position;
            // Only a Vector3 is read, while iTween's MoveTo also accepts a Transform as the
            // position.
            toV = (Vector3)args["position"];
        }
        else if (kind == Kind.Value)
        {
            fromF = System.Convert.ToSingle(args["from"]);
            toF = System.Convert.ToSingle(args["to"]);
        }
        else
        {
            fromV = transform.localScale;
            toV = (Vector3)args["amount"];
        }
    }

    void Apply(float t)
    {
        if (kind == Kind.Move)
        {
            Vector3 p = fromV + (toV - fromV) * Ease(ease, t);
            if (isLocal) transform.localPosition = p; else transform.position = p;
        }
        else if (kind == Kind.Value)
            Send("onupdate", fromF + (toF - fromF) * Ease(ease, t));
        else // a decaying shake around the starting scale, back to it at the end
            transform.localScale = fromV + toV * (t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 6f) * (1f - t));
    }

    static float Ease(EaseType e, float t)
    {
        switch (e)
        {
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            default: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
        }
    }

    // Sends the named callback to "<key>target" (or the tweened object), with the value when there is one.
    void Send(string key, object value)
    {
        if (!(args[key] is string method)) return;
        GameObject to = args.ContainsKey(key + "target") ? args[key + "target"] as GameObject : gameObject;
        if (to == null) return;
        if (value == null) to.SendMessage(method, SendMessageOptions.DontRequireReceiver);
        else to.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }
}
