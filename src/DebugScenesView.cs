/*
 * Debug settings for scene interaction, kept in Unity PlayerPrefs so the static properties can be
 * read from anywhere without an instance of this view. Start loads each toggle and slider from the
 * stored values before attaching listeners, so restoring the initial values never writes back.
 * Each listener goes through a private setter that saves PlayerPrefs immediately. Hit radius and
 * minimum bounding box are clamped on read to their slider ranges and fall back to defaults when
 * never stored.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugScenesView : MonoBehaviour
{
    public Toggle showAutomatedHintsTimer;
    public Toggle showHitAreas;
    public Toggle showActiveSceneArea;
    public Toggle useHintAsFind;
    public Toggle useHintAsFinish;
    public Slider hitRadiusSlider;
    public TextMeshProUGUI hitRadiusLabel;
    public Slider minBoundingBoxSlider;
    public TextMeshProUGUI minBoundingBoxLabel;

    private const string PLAYER_PREFS_SHOW_HIT_AREAS = "DEBUG_PLAYER_PREFS_SHOW_HIT_AREAS";
    private const string PLAYER_PREFS_SHOW_ACTIVE_AREA = "DEBUG_PLAYER_PREFS_SHOW_ACTIVE_AREA";
    /// <summary>
    /// Hit radius is kept between 0 and 50, default 5; a stored 80 reads back as 50.
    /// </summary>
    private const float MIN_HIT_RADIUS = 0.0f;
    private const float MAX_HIT_RADIUS = 50.0f;
    private const float DEFAULT_HIT_RADIUS = 05.0f;
    private const string PLAYER_PREFS_HIT_RADIUS = "DEBUG_PLAYER_PREFS_HIT_RADIUS";
    /// <summary>
    /// Fixed value: unlike the other settings it is neither stored in prefs nor set by a slider.
    /// </summary>
    private const float ADV_ITEM_DRAG_HIT_RADIUS = 35.0f;
    private const float MIN_MIN_BOUNDING_BOX = 0.0f;
    private const float MAX_MIN_BOUNDING_BOX = 200.0f;
    /// <summary>
    /// Minimum bounding box is kept between 0 and 200, default 48.
    /// </summary>
    private const float DEFAULT_MIN_BOUNDING_BOX = 048.0f;
    private const string PLAYER_PREFS_MIN_BOUNDING_BOX = "DEBUG_PLAYER_PREFS_MIN_BOUNDING_BOX";
    private const string PLAYER_PREFS_USE_HINT_AS_FIND = "DEBUG_PLAYER_PREFS_USE_HINT_AS_FIND";
    private const string PLAYER_PREFS_USE_HINT_AS_FINISH = "DEBUG_PLAYER_PREFS_USE_HINT_AS_FINISH";
    private const string PLAYER_PREFS_SHOW_AUTOMATED_HINTS_TIMER = "DEBUG_PLAYER_PREFS_SHOW_AUTOMATED_HINTS_TIMER";

    public static bool ShowHitAreas {
        get {
            // A missing key reads as 0, so every boolean flag here defaults to off.
            return PlayerPrefs.GetInt(PLAYER_PREFS_SHOW_HIT_AREAS) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_SHOW_HIT_AREAS, (value == false) ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    public static bool ShowActiveArea {
        get {
            return PlayerPrefs.GetInt(PLAYER_PREFS_SHOW_ACTIVE_AREA) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_SHOW_ACTIVE_AREA, (value == false) ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    public static float HitRadius {
        get {
            // The default applies only while the key has never been written.
            float value = PlayerPrefs.GetFloat(PLAYER_PREFS_HIT_RADIUS, DEFAULT_HIT_RADIUS);
            return Mathf.Clamp(value, MIN_HIT_RADIUS, MAX_HIT_RADIUS);
        }
        private set {
            // Stored without clamping; the slider's range keeps values in bounds when they are set
            // from this view.
            PlayerPrefs.SetFloat(PLAYER_PREFS_HIT_RADIUS, value);
            PlayerPrefs.Save();
        }
    }

    public static float AdvItemDragHitRadius {
        get {
            return ADV_ITEM_DRAG_HIT_RADIUS;
        }
    }

    public static float MinBoundingBox {
        get {
            float value = PlayerPrefs.GetFloat(PLAYER_PREFS_MIN_BOUNDING_BOX, DEFAULT_MIN_BOUNDING_BOX);
            return Mathf.Clamp(value, MIN_MIN_BOUNDING_BOX, MAX_MIN_BOUNDING_BOX);
        }
        private set {
            PlayerPrefs.SetFloat(PLAYER_PREFS_MIN_BOUNDING_BOX, value);
            PlayerPrefs.Save();
        }
    }
    public static bool UseHintAsFind {
        get {
            return PlayerPrefs.GetInt(PLAYER_PREFS_USE_HINT_AS_FIND) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_USE_HINT_AS_FIND, value? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static bool UseHintAsFinish {
        get {
            return PlayerPrefs.GetInt(PLAYER_PREFS_USE_HINT_AS_FINISH) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_USE_HINT_AS_FINISH, value? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public static bool ShowAutomatedHintsTimer {
        get {
            return PlayerPrefs.GetInt(PLAYER_PREFS_SHOW_AUTOMATED_HINTS_TIMER) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYER_PREFS_SHOW_AUTOMATED_HINTS_TIMER, (value == false) ? 0 : 1);
            PlayerPrefs.Save();
        }
    }

    void Start() {
        showAutomatedHintsTimer.isOn = ShowAutomatedHintsTimer;
        showAutomatedHintsTimer.onValueChanged.AddListener(OnShowAutomatedHintsTimerValueChanged);
        showHitAreas.isOn = ShowHitAreas;
        showHitAreas.onValueChanged.AddListener(OnShowHitAreasValueChanged);
        showActiveSceneArea.isOn = ShowActiveArea;
        showActiveSceneArea.onValueChanged.AddListener(OnShowActiveSceneAreaChanged);
        useHintAsFind.isOn = UseHintAsFind;
        useHintAsFind.onValueChanged.AddListener(OnUseHintAsFindChanged);
        useHintAsFinish.isOn = UseHintAsFinish;
        useHintAsFinish.onValueChanged.AddListener(OnUseHintAsFinishChanged);
        hitRadiusSlider.minValue = MIN_HIT_RADIUS;
        hitRadiusSlider.maxValue = MAX_HIT_RADIUS;
        // Bounds are set before the value, because a Slider clamps its value to the current min
        // and max.
        hitRadiusSlider.value = HitRadius;
        // The label shows the clamped stored value, not the raw pref.
        hitRadiusLabel.text = HitRadius.ToString();
        hitRadiusSlider.onValueChanged.AddListener(OnHitRadiusSliderValueChanged);
        minBoundingBoxSlider.minValue = MIN_MIN_BOUNDING_BOX;
        minBoundingBoxSlider.maxValue = MAX_MIN_BOUNDING_BOX;
        minBoundingBoxSlider.value = MinBoundingBox;
        minBoundingBoxLabel.text = MinBoundingBox.ToString();
        minBoundingBoxSlider.onValueChanged.AddListener(OnMinBoundingBoxSliderValueChanged);
    }

    void OnShowAutomatedHintsTimerValueChanged(bool value) {
        ShowAutomatedHintsTimer = value;
    }

    void OnShowHitAreasValueChanged(bool value) {
        ShowHitAreas = value;
    }

    void OnShowActiveSceneAreaChanged(bool value) {
        ShowActiveArea = value;
    }

    void OnUseHintAsFindChanged(bool value) {
        UseHintAsFind = value;
    }

    void OnUseHintAsFinishChanged(bool value) {
        UseHintAsFinish = value;
    }

    void OnHitRadiusSliderValueChanged(float value) {
        HitRadius = value;
        // The label uses the raw slider value with float ToString, so fractional values show their
        // decimals.
        hitRadiusLabel.text = value.ToString();
    }

    void OnMinBoundingBoxSliderValueChanged(float value) {
        MinBoundingBox = value;
        minBoundingBoxLabel.text = value.ToString();
    }
}
