/*
 * Holds the text-to-speech settings and lets the user hear them. The constructor loads
 * SpeechSettingModel through SerializeUtils and sets a localized sample sentence. Listen applies
 * the model's speed and voice to a SpeechSynthesizer and speaks the sample, and Save asks
 * SerializeUtils to persist the settings.
 */
using BRIVABEX.Models.Settings;
using System;
using System.Collections.Generic;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models.Settings;
using Primary.Utils;
using System.Globalization;
using System.Speech.Synthesis;

namespace Primary.ViewModels.SystemSetting
{
    /// <remarks>
    /// 文字转语音相关配置
    /// </remarks>
    public class TextToSpeechViewModel : NotificationObject
    {

        private SpeechSettingModel _speechSettingModel;
        private string _testListenText;
       
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ListenCommand { get; private set; }
        /// <summary>
        /// One synthesizer serves both the voice list and Listen, so the rate, volume and voice set
        /// in Listen stay on it until the next call.
        /// </summary>
        private SpeechSynthesizer speak = new SpeechSynthesizer();

        public string[] VoiceList
        {
            get
            {
                // Lists, by name, only the enabled voices for the installed UI culture; the name
                // is the form SelectVoice takes in Listen, and the list is rebuilt on every get.
                var voice = this.speak.GetInstalledVoices(CultureInfo.InstalledUICulture);
                List<string> newVoice = new List<string>();
                foreach (var item in voice)
                {
                    if (item.Enabled)
                    {
                        newVoice.Add(item.VoiceInfo.Name);
                    }
                }
                return newVoice.ToArray();
            }
        }

        public SpeechSettingModel SpeechSettingModel
        {
            get { return this._speechSettingModel; }
            set { this._speechSettingModel = value; RaisePropertyChanged("SpeechSettingModel"); }
        }

        public string TestListenText
        {
            get { return _testListenText; }
            set { _testListenText = value; RaisePropertyChanged("TestListenText"); }
        }


        public TextToSpeechViewModel()
        {
            this.SaveCommand = new DelegateCommand(this.Save);
            this.ListenCommand = new DelegateCommand(this.Listen);
            this.SpeechSettingModel = SerializeUtils.Get<SpeechSettingModel>();
            TestListenText = Core.Proxy.Language.Get("Lang.SpeechTestContent");
        }


        #region 事件处理

        public void Save()
        {
            try
            {
                SerializeUtils.Save<SpeechSettingModel>();
                Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Listen()
        {
            try
            {
                // SpeechSynthesizer.Rate accepts -10 to 10 and Volume 0 to 100; a Speed outside
                // that range, or a voice name that is not installed and enabled, throws and is
                // shown by the catch.
                speak.Rate = this.SpeechSettingModel.Speed;
                speak.Volume = 100;
                speak.SelectVoice(this.SpeechSettingModel.Voice);
                // Speak is synchronous, so the caller waits until the sample has been read out.
                speak.Speak(TestListenText);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
