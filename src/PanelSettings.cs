/*
 * Settings panel whose four sliders edit music volume, effects volume, speech volume and speech
 * speed on AudioManager. Show loads the current values, a background colour chosen by category and
 * the user id, and Hide saves the volume options. Start also fills the version label and wires the
 * policy button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelSettings : BaseMenuPanel
{
    public Slider[] sliders;
    public Image background;

    [Header("Colors")]
    public Color[] colorsBackground;

    public InputField fieldId;
    public Text versionLabel;
    public Button btPolicy;

    protected override void Start()
    {
        base.Start();

        Init();

        versionLabel.text = "Ver. " + Application.version;
        btPolicy.onClick.AddListener(() =>
        {
            Application.OpenURL("https://policy.example/p/201.html");
        });
    }

    public override void Show()
    {
        base.Show();

        // Slider order is fixed: 0 music, 1 effects, 2 speech volume, 3 speech speed; setting
        // value here also fires onValueChanged when it changes.
        sliders[0].value = AudioManager.Instance.musicVolume;
        sliders[1].value = AudioManager.Instance.fxVolume;
        sliders[2].value = AudioManager.Instance.speechVolume;
        sliders[3].value = AudioManager.Instance.speechSpeed;
        // Category indexes colorsBackground, so the array needs an entry for every category value.
        background.color = colorsBackground[(int)UserDataManager.Instance().category];

        fieldId.text = GooglePlayManager.Instance().GetFirebaseUserId(true);
    }

    private void Init()
    {
        sliders[0].onValueChanged.AddListener((float volume) =>
        {
            // Music goes through ChangeMusicVolume, while the other sliders assign AudioManager
            // fields directly.
            AudioManager.Instance.ChangeMusicVolume(volume);
        });

        sliders[1].onValueChanged.AddListener((float volume) =>
        {
            AudioManager.Instance.fxVolume = volume;
        });

        sliders[2].onValueChanged.AddListener((float volume) =>
        {
            AudioManager.Instance.speechVolume = volume;
        });

        sliders[3].onValueChanged.AddListener((float volume) =>
        {
            AudioManager.Instance.speechSpeed = volume;
        });
    }

    public override void Hide()
    {
        base.Hide();

        // Volume options are saved when the panel hides.
        AudioManager.Instance.SaveVolumeOptions();
    }
}
