/*
 * Drives the page's visual state: a twelve-bar level meter, the position slider and time labels,
 * and mode methods that set button images, styles, enabled flags and the status label for
 * recording, pause, playback and seeking. The same code switches between dictation and instruction
 * recording and between insertion and overwrite editing. It also wraps haptic and vibration calls.
 * Almost every UI method runs its work through MainThread.BeginInvokeOnMainThread, so audio
 * callbacks on other threads can call it. The composite modes (InitialMode, InactiveMode,
 * ActiveMode) build on the smaller ones, so the order of their calls decides which setting wins.
 */
using AlreBex.Helpers;
using AlreBex.Services.Audio;

namespace AlreBex;

public partial class DictationEditorPage
{
    // GUI
    void SetVueMeterValue(double value)
    {
        // Each bar has its own base height, giving a profile that peaks at bars 4 and 8. Each
        // height is round(value / 100 * base) + 15, clamped to 12..100. At value 50, bar 8 (base
        // 100) gets 50 + 15 = 65. At value 0, every bar is 15.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Offset added to every bar so the meter never collapses at silence.
            int vmbMinHeightRequest = 15; // 15
            double heightValue = 16;
            double heightValue2 = 36;
            double heightValue3 = 60;
            double heightValue4 = 80;
            double heightValue5 = 50;
            double heightValue6 = 24;
            double heightValue7 = 60;
            double heightValue8 = 100;
            double heightValue9 = 70;
            double heightValue10 = 42;
            double heightValue11 = 24;
            double heightValue12 = 16;

            // Math.Round uses banker's rounding. For example, bar 10 at value 25 gives 10.5, which
            // rounds to 10, for a height of 25.
            heightValue = Math.Round(((value / 100) * heightValue)) + vmbMinHeightRequest;
            // Because of the +15 offset, this floor is reached only when value is negative.
            if (heightValue < 12)
            {
                heightValue = 12;
            }
            if (heightValue > 100)
            {
                heightValue = 100;
            }
            vmb1.HeightRequest = heightValue;

            heightValue2 = Math.Round(((value / 100) * heightValue2)) + vmbMinHeightRequest;
            if (heightValue2 < 12)
            {
                heightValue2 = 12;
            }
            if (heightValue2 > 100)
            {
                heightValue2 = 100;
            }
            vmb2.HeightRequest = heightValue2;

            heightValue3 = Math.Round(((value / 100) * heightValue3)) + vmbMinHeightRequest;
            if (heightValue3 < 12)
            {
                heightValue3 = 12;
            }
            if (heightValue3 > 100)
            {
                heightValue3 = 100;
            }
            vmb3.HeightRequest = heightValue3;

            heightValue4 = Math.Round(((value / 100) * heightValue4)) + vmbMinHeightRequest;
            if (heightValue4 < 12)
            {
                heightValue4 = 12;
            }
            if (heightValue4 > 100)
            {
                heightValue4 = 100;
            }
            vmb4.HeightRequest = heightValue4;

            heightValue5 = Math.Round(((value / 100) * heightValue5)) + vmbMinHeightRequest;
            if (heightValue5 < 12)
            {
                heightValue5 = 12;
            }
            if (heightValue5 > 100)
            {
                heightValue5 = 100;
            }
            vmb5.HeightRequest = heightValue5;

            heightValue6 = Math.Round(((value / 100) * heightValue6)) + vmbMinHeightRequest;
            if (heightValue6 < 12)
            {
                heightValue6 = 12;
            }
            if (heightValue6 > 100)
            {
                heightValue6 = 100;
            }
            vmb6.HeightRequest = heightValue6;

            heightValue7 = Math.Round(((value / 100) * heightValue7)) + vmbMinHeightRequest;
            if (heightValue7 < 12)
            {
                heightValue7 = 12;
            }
            if (heightValue7 > 100)
            {
                heightValue7 = 100;
            }
            vmb7.HeightRequest = heightValue7;

            // Bar 8 is the only bar that can reach the 100 ceiling for values up to 100: 85 gives
            // exactly 100, and 86 would give 101 and be clamped.
            heightValue8 = Math.Round(((value / 100) * heightValue8)) + vmbMinHeightRequest;
            if (heightValue8 < 12)
            {
                heightValue8 = 12;
            }
            if (heightValue8 > 100)
            {
                heightValue8 = 100;
            }
            vmb8.HeightRequest = heightValue8;

            heightValue9 = Math.Round(((value / 100) * heightValue9)) + vmbMinHeightRequest;
            if (heightValue9 < 12)
            {
                heightValue9 = 12;
            }
            if (heightValue9 > 100)
            {
                heightValue9 = 100;
            }
            vmb9.HeightRequest = heightValue9;

            heightValue10 = Math.Round(((value / 100) * heightValue10)) + vmbMinHeightRequest;
            if (heightValue10 < 12)
            {
                heightValue10 = 12;
            }
            if (heightValue10 > 100)
            {
                heightValue10 = 100;
            }
            vmb10.HeightRequest = heightValue10;

            heightValue11 = Math.Round(((value / 100) * heightValue11)) + vmbMinHeightRequest;
            if (heightValue11 < 12)
            {
                heightValue11 = 12;
            }
            if (heightValue11 > 100)
            {
                heightValue11 = 100;
            }
            vmb11.HeightRequest = heightValue11;

            heightValue12 = Math.Round(((value / 100) * heightValue12)) + vmbMinHeightRequest;
            if (heightValue12 < 12)
            {
                heightValue12 = 12;
            }
            if (heightValue12 > 100)
            {
                heightValue12 = 100;
            }
            vmb12.HeightRequest = heightValue12;
        }); 
    }


    /// <summary>
    /// Sets the slider range to the duration in milliseconds before placing the thumb, so the thumb
    /// is checked against the new maximum.
    /// </summary>
    void SetAudioTime(long position, long duration)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (duration == 0)
            {
                AudioSlider.Maximum = 0;
            }
            else
            {
                AudioSlider.Maximum = duration;
            }

            // The thumb is clamped to the end, while the position label below still shows the
            // unclamped position.
            if (position > duration)
            {
                AudioSlider.Value = duration;
            }
            else
            {
                AudioSlider.Value = position;
            }

            AudioPositionLabel.Text = MilliSecondsToHms(position);
            AudioDurationLabel.Text = MilliSecondsToHms(duration);
        });
    }

    /// <summary>
    /// Compares against the slider's current Maximum, so SetAudioTime must already have set the
    /// duration range.
    /// </summary>
    void SetAudioPosition(long position)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (position > AudioSlider.Maximum)
            {
                AudioSlider.Value = AudioSlider.Maximum;
            }
            else
            {
                AudioSlider.Value = position;
            }
            AudioPositionLabel.Text = MilliSecondsToHms(position);
        });
    }

    /// <summary>
    /// Writes IsVisible only when it would change.
    /// </summary>
    void ControlMode(bool show)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (ControlModeFrame.IsVisible != show)
            {
                ControlModeFrame.IsVisible = show;
            }
        });
    }

    /// <summary>
    /// Resets to the paused dictation layout without changing currentAudioType. RecordingPauseMode
    /// runs after DictationMode, so its record-button style, which depends on the current type, is
    /// the one that stays.
    /// </summary>
    void InitialMode(bool hideInfoOverlay = true)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (hideInfoOverlay)
            {
                animateInfoImage?.StopRotation();
                ShowInfosOverlay(false);
            }
            ControlMode(false);
            DictationMode();
            RecordingPauseMode();
        });
    }

    /// <summary>
    /// Resets the layout, zeroes the times and shows the overlay with a microphone-disabled icon
    /// and message.
    /// </summary>
    void InactiveMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InitialMode(true);
            SetAudioTime(0, 0);
            animateInfoImage?.StopRotation();
            SetInfosOverlayProperties("\uF131", ColorsHelper.DarkRed, "Microphone désactivé", false);
            ShowInfosOverlay(true);
            StateLabel.Text = "Microphone désactivé";
        });
    }

    /// <summary>
    /// The disabling must come after InitialMode, because RecordingPauseMode inside it enables
    /// these controls. NewSendButton is left out and stays enabled.
    /// </summary>
    void ActiveMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InitialMode(true);
            SetAudioTime(0, 0);
            RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = AudioSlider.IsEnabled = DeleteButton.IsEnabled = InstDictButton.IsEnabled = false;
        });
    }

    /// <summary>
    /// True shows the send image on NewSendButton; false shows the new-recording image.
    /// </summary>
    void IsInDictationMode(bool value)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (value == true)
            {
                NewSendButton.ImageSource = Resources["SendButtonImage"] as FontImageSource;
            }
            else
            {
                NewSendButton.ImageSource = Resources["NewButtonImage"] as FontImageSource;
            }
        });
    }

    /// <summary>
    /// Turns the record button into a stop button and disables every transport and editing control,
    /// NewSendButton included.
    /// </summary>
    void RecordingMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
            {
                RecordButton.ImageSource = Resources["StopButtonImage"] as FontImageSource;
                RecordButton.Style = Resources["StopButtonStyle"] as Style;

                RewindButton.IsEnabled = PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = AudioSlider.IsEnabled = NewSendButton.IsEnabled = DeleteButton.IsEnabled = InstDictButton.IsEnabled = false;

                StateLabel.Text = "Enregistrement en cours";
            });
    }

    /// <summary>
    /// Restores the record and play images, picks the record style for the current audio type and
    /// re-enables the seven controls that RecordingMode disabled.
    /// </summary>
    void RecordingPauseMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
            {
                RecordButton.ImageSource = Resources["RecordButtonImage"] as FontImageSource;
                PlayPauseButton.ImageSource = Resources["PlayButtonImage"] as FontImageSource;
                if (currentAudioType == AudioService.AudioType.Instruction)
                {
                    RecordButton.Style = Resources["RecordInstButtonStyle"] as Style;
                }
                else
                {
                    RecordButton.Style = Resources["RecordButtonStyle"] as Style;
                }

                PlayPauseButton.IsEnabled = ForwardButton.IsEnabled = RewindButton.IsEnabled = AudioSlider.IsEnabled = NewSendButton.IsEnabled = DeleteButton.IsEnabled = InstDictButton.IsEnabled = true;

                StateLabel.Text = "Pause";
            });
    }

    /// <summary>
    /// Playing, fast-forward and rewind all show the pause image; only the status text differs.
    /// </summary>
    void PlayingMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            PlayPauseButton.ImageSource = Resources["PauseButtonImage"] as FontImageSource;

            StateLabel.Text = "Lecture en cours";
        });
    }

    void FastForwardingMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            PlayPauseButton.ImageSource = Resources["PauseButtonImage"] as FontImageSource;

            StateLabel.Text = "Avance rapide";
        });
    }

    void RewindingMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            PlayPauseButton.ImageSource = Resources["PauseButtonImage"] as FontImageSource;

            StateLabel.Text = "Retour arrière";
        });
    }

    /// <summary>
    /// Gives the dictation look to the type toggle, record button, slider track and all twelve
    /// meter bars.
    /// </summary>
    void DictationMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InstDictButton.ImageSource = Resources["InstructionButtonImage"] as FontImageSource;
            RecordButton.Style = Resources["RecordButtonStyle"] as Style;

            AudioSlider.MinimumTrackColor = ColorsHelper.Primary;

            vmb1.Style = vmb2.Style = vmb3.Style = vmb4.Style = vmb5.Style = vmb6.Style = vmb7.Style = vmb8.Style = vmb9.Style = vmb10.Style = vmb11.Style = vmb12.Style = Resources["DictationRectStyle"] as Style;
        });
    }

    /// <summary>
    /// Mirror of DictationMode with the instruction images, styles and green slider track.
    /// </summary>
    void InstructionMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InstDictButton.ImageSource = Resources["DictationButtonImage"] as FontImageSource;
            RecordButton.Style = Resources["RecordInstButtonStyle"] as Style;

            AudioSlider.MinimumTrackColor = ColorsHelper.Green;

            vmb1.Style = vmb2.Style = vmb3.Style = vmb4.Style = vmb5.Style = vmb6.Style = vmb7.Style = vmb8.Style = vmb9.Style = vmb10.Style = vmb11.Style = vmb12.Style = Resources["InstructionRectStyle"] as Style;
        });
    }

    /// <summary>
    /// Only the toggle's image changes; currentAudioMode is set by SwitchAudioEditionMode.
    /// </summary>
    void InsertionMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InsertOverwriteButton.ImageSource = Resources["InsertionButtonImage"] as FontImageSource;
        });
    }

    void OverwriteMode()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InsertOverwriteButton.ImageSource = Resources["OverwriteButtonImage"] as FontImageSource;
        });
    }

    /// <summary>
    /// Any type other than dictation switches to dictation. The switch below reads the updated
    /// currentAudioType, so it shows the mode just entered.
    /// </summary>
    void SwitchAudioFileMode()
    {
        SetAudioType(currentAudioType == AudioService.AudioType.Dictation
            ? AudioService.AudioType.Instruction
            : AudioService.AudioType.Dictation);

        switch (currentAudioType)
        {
            case AudioService.AudioType.Dictation:
                DictationMode();
                ShowToolTip("Mode dictée", 2000);
                break;
            case AudioService.AudioType.Instruction:
                InstructionMode();
                ShowToolTip("Mode instruction", 2000);
                break;
        }
    }

    /// <summary>
    /// Updates the stored mode and the button image together so they stay in step.
    /// </summary>
    void SwitchAudioEditionMode()
    {
        switch (currentAudioMode)
        {
            case AudioService.AudioMode.Insertion:
                currentAudioMode = AudioService.AudioMode.Overwrite;
                OverwriteMode();
                ShowToolTip("Mode écrasement", 2000);
                break;
            case AudioService.AudioMode.Overwrite:
                currentAudioMode = AudioService.AudioMode.Insertion;
                InsertionMode();
                ShowToolTip("Mode insertion", 2000);
                break;
        }
    }

    /// <summary>
    /// Builds a DateTime whose ticks equal the elapsed time and formats it. Below one hour the
    /// result is mm:ss, so 65,000 ms becomes "01:05". From one hour up it is HH:mm:ss, so 3,725,000
    /// ms becomes "01:02:05". HH wraps after 24 hours, and negative input makes the DateTime
    /// constructor throw.
    /// </summary>
    string MilliSecondsToHms(long timeInMs)
    {
        if (timeInMs < 3600000)
        {
            return new DateTime(TimeSpan.FromMilliseconds(timeInMs).Ticks).ToString("mm:ss");
        }
        else
        {
            return new DateTime(TimeSpan.FromMilliseconds(timeInMs).Ticks).ToString("HH:mm:ss");
        }
    }

    /// <summary>
    /// Failures are written to the console and swallowed so a missing haptic engine does not
    /// interrupt the page. The unsupported-feature case is caught first for its own message.
    /// </summary>
    public void HapticFeedbackClick()
    {
        try
        {
            HapticFeedback.Perform(HapticFeedbackType.Click);
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            Console.WriteLine("Haptic feature not supported : " + fnsEx.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Haptic feature error : " + ex.Message);
        }
    }

    /// <summary>
    /// Same error handling as HapticFeedbackClick, with the long-press pattern.
    /// </summary>
    public void HapticFeedbackLongPress()
    {
        try
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            Console.WriteLine("Haptic feature not supported : " + fnsEx.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Haptic feature error : " + ex.Message);
        }
    }

    //Phone vibration
    public void Vibrate(int timeInMs)
    {
        // Converts the millisecond count to a TimeSpan. Unsupported hardware or other errors are
        // logged to the console instead of being thrown.
        try
        {
            Vibration.Vibrate(TimeSpan.FromMilliseconds(timeInMs));
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            Console.WriteLine("Vibrate feature not supported : " + fnsEx.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Vibrate feature error : " + ex.Message);
        }
    }
}
