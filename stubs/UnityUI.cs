// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems)
// and TextMeshPro (TMPro): the widgets keep their settings; events really invoke their listeners
// (Button.onClick, Slider.onValueChanged, which Slider.value fires on a change); no layout engine
// and no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) _calls.Add(call); }
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) _calls.Add(call); }
        public void Invoke(T0 arg) { foreach (var c in _calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 delta;
        public Vector2 position;
    }

    public interface IEventSystemHandler { }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : Behaviour
    {
        public Graphic targetGraphic;
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
        // A left click on an active, interactable button runs its listeners.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!interactable || !enabled || !gameObject.activeInHierarchy) return;
            onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        public RectTransform fillRect, handleRect;
        public Direction direction;
        private float _min, _max = 1f, _value;

        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }
        /// <summary>
        /// Here only exactly equal bounds give 0; Unity's Slider also gives 0 when they are
        /// approximately equal.
        /// </summary>
        public float normalizedValue => _max == _min ? 0f : (_value - _min) / (_max - _min);
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, _min, _max);
            if (v == _value) return;
            _value = v;
            // Fill and handle always move along x here, whatever direction is, and keep their
            // other anchors. Unity's Slider takes the axis and side from direction and also resets
            // the fill's other anchors.
            if (fillRect != null) fillRect.anchorMax = new Vector2(normalizedValue, fillRect.anchorMax.y);
            if (handleRect != null) handleRect.anchorMin = handleRect.anchorMax = new Vector2(normalizedValue, handleRect.anchorMax.y);
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class LayoutElement : Behaviour
    {
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f;
        public float flexibleWidth = -1f, flexibleHeight = -1f;
    }

    public abstract class LayoutGroup : Behaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight;
        public bool childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class ScrollRect : Behaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1f;
        public MovementType movementType = MovementType.Elastic;
        public RectTransform viewport, content;
    }

    public class RectMask2D : Behaviour { }
    public class GraphicRaycaster : Behaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left = 257, Center = 258, Right = 260, MidlineLeft = 513, Midline = 514 }

    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_FontAsset : UnityEngine.Object { }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin, fontSizeMax;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
        public bool richText = true, enableWordWrapping = true, enableAutoSizing;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
