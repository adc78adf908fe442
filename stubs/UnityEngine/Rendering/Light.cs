// Stand-in for UnityEngine.Light (Unity engine), written for this project's stand-in engine. The
// stand-in lights nothing: a light holds its colour and intensity.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField]
        private Color Color = Color.white;

        [SerializeField]
        private float Intensity = 1f;

        public Color color
        {
            get => Color;
            set => Color = value;
        }

        public float intensity
        {
            get => Intensity;
            set => Intensity = value;
        }
    }
}
