// Stand-in for the post-processing package: a volume's profile holds effect settings and their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Holds only the value, with no overrideState flag as Unity's ParameterOverride has.
    /// </summary>
    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class BoolParameter : ParameterOverride<bool> { }
    public sealed class FloatParameter : ParameterOverride<float> { }
    public sealed class ColorParameter : ParameterOverride<Color> { }

    public abstract class PostProcessEffectSettings : Object
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public sealed class Bloom : PostProcessEffectSettings { }
    public sealed class Grain : PostProcessEffectSettings { }
    public sealed class Vignette : PostProcessEffectSettings { public ColorParameter color = new ColorParameter(); }
    public sealed class DepthOfField : PostProcessEffectSettings { public FloatParameter focalLength = new FloatParameter { value = 50f }; }

    public sealed class PostProcessProfile : Object
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (var s in settings)
                if (s is T t) { outSetting = t; return true; }
            outSetting = null;
            return false;
        }

        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            var s = new T { name = typeof(T).Name };
            settings.Add(s);
            return s;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }
}
