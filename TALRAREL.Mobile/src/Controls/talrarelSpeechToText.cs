/*
 * Wraps the platform ISpeechToText service, which is resolved through DependencyService. The
 * constructor subscribes to the service's events and asks it to check permission, so Start and
 * Stop act on an instance that is already wired up. Property changes from the service are
 * re-raised unchanged. Each recognition result first raises ListeningStopped and then, if it holds
 * usable text, raises TextChanged.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelSpeechToText : INotifyPropertyChanged
	{
		#region Variables
		private ISpeechToText speechToText;
		#endregion
		#region Properties
		public bool IsMicrophoneAvailable
		{
			get
			{
				// Returns false instead of throwing when no platform service is held.
				if (speechToText == null)
					return false;

				return speechToText.IsMicrophoneAvailable;
			}
		}

		public bool IsListening
		{
			get
			{
				if (speechToText == null)
					return false;

				return speechToText.IsListening;
			}
		}
		#endregion
		#region Public Events
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<EventArgsVoiceRecognition> TextChanged;
		public event EventHandler ListeningStopped;
		#endregion
		#region Constructor
		public talrarelSpeechToText()
		{
			// The handlers, the permission check and later Start and Stop calls all act on this
			// one resolved instance.
			speechToText = DependencyService.Get<ISpeechToText>();
			speechToText.PropertyChanged += SpeechToText_PropertyChanged;
			speechToText.TextChanged += SpeechToText_TextChanged;
			speechToText.CheckPermission();
		}
		#endregion
		#region Public Functions
		public void Start()
		{
			speechToText.Start();
		}

		public void Stop()
		{
			speechToText.Stop();
		}
		#endregion
		#region Private Functions
		private void SpeechToText_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e.PropertyName);
		}

		private void SpeechToText_TextChanged(object sender, EventArgsVoiceRecognition e)
		{
			// ListeningStopped fires for every result, including the status words filtered out
			// below, so listeners learn that recognition ended even when no usable text arrived.
			ListeningStopped?.Invoke(this, e);

			// An empty result, or one that equals one of these status words ignoring case, is not
			// raised as TextChanged. For example, "NoMatch" only triggers ListeningStopped.
			if ((e.Text != "") &&
				(e.Text.ToLower() != "nomatch") &&
				(e.Text.ToLower() != "insufficientpermissions") &&
				(e.Text.ToLower() != "recognizerbusy") &&
				(e.Text.ToLower() != "speechtimeout") &&
				(e.Text.ToLower() != "client")
				)
				TextChanged?.Invoke(this, e);
		}

		private void OnPropertyChanged(string propertyName = null)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
