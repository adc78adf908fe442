using System.Collections.Generic;
using System.Linq;
using System.Text;
using PC.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.Host
{
    /// <summary>
    /// The stand-in screen: each active object, indented under its parent, with what it shows; a
    /// hidden view, a window not shown, a canvas turned off are marked so; world objects show
    /// their place, animation, sound and particles.
    /// </summary>
    public static class SceneDump
    {
        public static string Write(GameObject root)
        {
            var text = new StringBuilder();
            var roots = root != null ? new[] { root } : Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
            foreach (var gameObject in roots)
            {
                Write(gameObject, 0, text);
            }
            return text.ToString();
        }

        private static void Write(GameObject gameObject, int depth, StringBuilder text)
        {
            if (!gameObject.activeInHierarchy)
            {
                if (gameObject.transform.parent != null && gameObject.transform.parent.gameObject.activeInHierarchy && gameObject.GetComponent<PCUIView>() != null)
                {
                    text.Append(' ', depth * 2).Append(gameObject.name).AppendLine(" | not shown");
                }
                return;
            }
            text.Append(' ', depth * 2).Append(gameObject.name);
            foreach (var detail in Details(gameObject))
            {
                text.Append(" | ").Append(detail);
            }
            text.AppendLine();
            foreach (Transform child in gameObject.transform)
            {
                Write(child.gameObject, depth + 1, text);
            }
        }

        private static IEnumerable<string> Details(GameObject gameObject)
        {
            foreach (var component in gameObject.GetComponents<Component>())
            {
                switch (component)
                {
                    case TMP_Text label when label.enabled:
                        yield return $"text \"{label.text}\"";
                        break;
                    case Image image when image.enabled:
                        yield return image.fillAmount < 1f ? $"image {SpriteName(image.sprite)} fill {image.fillAmount:0.##}" : $"image {SpriteName(image.sprite)}";
                        break;
                    case Toggle toggle:
                        yield return $"toggle {(toggle.isOn ? "on" : "off")}";
                        break;
                    case Slider slider:
                        yield return $"slider {slider.value:0.##}";
                        break;
                    case CanvasGroup group when group.alpha < 1f:
                        yield return $"alpha {group.alpha:0.##}";
                        break;
                    case Canvas canvas when !canvas.enabled:
                        yield return "canvas off";
                        break;
                    case PCUIViewExpanded window when !window.IsShown:
                    case PCUIViewOverlay overlay when !overlay.IsShown:
                        yield return "not shown";
                        break;
                }
                if (component is Selectable selectable && !selectable.interactable)
                {
                    yield return "not interactable";
                }
                foreach (var detail in WorldDetails(component))
                {
                    yield return detail;
                }
            }
        }

        /// <summary>
        /// What a world object shows: where it stands, turns and how big it is (when moved from
        /// its parent's place), its animation, its sound and its particles.
        /// </summary>
        private static IEnumerable<string> WorldDetails(Component component)
        {
            switch (component)
            {
                case Transform transform when !(transform is RectTransform):
                    if (transform.localPosition != Vector3.zero)
                    {
                        yield return $"at {Vector(transform.position)}";
                    }
                    if (transform.localRotation != Quaternion.identity)
                    {
                        yield return $"turned {Vector(transform.eulerAngles)}";
                    }
                    if (transform.localScale != Vector3.one)
                    {
                        yield return $"scale {Vector(transform.localScale)}";
                    }
                    break;
                case Animator animator when !string.IsNullOrEmpty(animator.GetCurrentAnimatorStateInfo(0).ToString()):
                    yield return $"animation {animator.GetCurrentAnimatorStateInfo(0)}";
                    break;
                case AudioSource audio when audio.isPlaying:
                    yield return $"audio {(audio.clip ? audio.clip.name : "none")} volume {audio.volume:0.##} spatial {audio.spatialBlend:0.##}";
                    break;
                case ParticleSystem particles:
                    yield return $"particles rate {particles.emission.rateOverTime.constant:0.##}";
                    break;
            }
        }

        private static string Vector(Vector3 vector) => $"({vector.x:0.##}, {vector.y:0.##}, {vector.z:0.##})";

        private static string SpriteName(Sprite sprite) => sprite ? sprite.name : "none";
    }
}
