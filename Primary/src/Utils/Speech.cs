using BRIVABEX.Models.Settings;
using Core.Proxy;
using System.Speech.Synthesis;

namespace Primary.Utils
{
    /// <summary>
    /// 语音播报: speaks the scan pages' prompts with the saved speech settings (voice and speed,
    /// and the prompt texts in Setting). Each prompt is queued without waiting, so scanning goes
    /// on while it is spoken.
    /// </summary>
    public class Speech
    {
        private static readonly SpeechSynthesizer synthesizer = new SpeechSynthesizer();

        /// <summary>The saved speech settings: voice, speed and the prompt texts.</summary>
        public static SpeechSettingModel Setting
        {
            get { return SerializeUtils.Get<SpeechSettingModel>(); }
        }

        public static void SpeakAsync(string text)
        {
            SpeakAsync(Setting, text);
        }

        /// <summary>Speaks text with the voice and speed of the given settings.</summary>
        public static void SpeakAsync(SpeechSettingModel setting, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;
            lock (synthesizer)
            {
                synthesizer.Rate = setting.Speed;
                if (!string.IsNullOrEmpty(setting.Voice))
                    synthesizer.SelectVoice(setting.Voice);
                synthesizer.SpeakAsync(text);
            }
        }
    }
}
