// Stand-in for the Post Processing Stack v1 (UnityEngine.PostProcessing) used by the game's cameras, so the game's scripts run outside the engine; a profile keeps which effects are on, and nothing is drawn.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AntialiasingModel : PostProcessingModel { }
    public class AmbientOcclusionModel : PostProcessingModel { }
    public class DepthOfFieldModel : PostProcessingModel { }
    public class EyeAdaptationModel : PostProcessingModel { }
    public class BloomModel : PostProcessingModel { }
    public class ColorGradingModel : PostProcessingModel { }
    public class VignetteModel : PostProcessingModel { }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public EyeAdaptationModel eyeAdaptation = new EyeAdaptationModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
