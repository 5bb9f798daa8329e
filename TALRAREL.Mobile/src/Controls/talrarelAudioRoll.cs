/*
 * Shows a horizontal strip of recorded audio clips beside an action area where new clips are
 * recorded, with a divider and a count label below. The constructor builds the action area (add
 * icon plus a hidden recorder) next to a horizontally scrolling row. Tapping the add icon swaps it
 * for the recorder, and a completed recording comes back through AddAudio as a new item with a
 * play/stop tile and a delete icon. The Audios list and the row's children are kept at matching
 * positions, and every add or removal reruns RefreshActionArea and RefreshCount so the limit,
 * visibility and counter stay current.
 */
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;
using TALRAREL.Mobile.Interfaces;
using System;
using System.Collections.Generic;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelAudioRoll : talrarelStackLayout
    {
        /// <summary>
        /// Zero means no limit: every limit check in this class is written as "Count &gt;=
        /// MaxAudios &amp;&amp; MaxAudios != 0".
        /// </summary>
        private int iMaxAudios = 0;
        public int MaxAudios
        {
            get
            {
                return iMaxAudios;
            }
            set
            {
                // Values that are negative or smaller than the current count are ignored without
                // error; for example with 3 clips, setting 2 leaves the old limit in place.
                if (Audios.Count <= value && value >= 0)
                {
                    iMaxAudios = value;
                    RefreshActionArea();
                    RefreshCount();
                }
            }
        }

        /// <summary>
        /// Action area on the left of the roll; holds the add icon and the recorder, and its colour
        /// and visibility are switched by RefreshActionArea.
        /// </summary>
        private talrarelStackLayout layoutActionStack = new talrarelStackLayout
        {
            HeightRequest = 100,
            WidthRequest = 100,
            BackgroundColor = Color.LightGray
        };
        talrarelIcon iconAddNew = new talrarelIcon("FontAwesome.otf")
        {
            Icon = IconSet.talrarel_Add_New,
            IsVisible = true
        };
        talrarelAudioRecorder audioRecorder = new talrarelAudioRecorder
        {
            IsVisible = false
        };

        /// <summary>
        /// Index i here must match child i of layoutRollStack, because RemoveAudio removes the same
        /// index from both; add items only through AddAudio so the two stay in step.
        /// </summary>
        public List<AudioRollItem> Audios { get; } = new List<AudioRollItem>();

        private IconSet iconDelete = IconSet.md_Delete;
        public IconSet DeleteIcon
        {
            get
            {
                return iconDelete;
            }
            set
            {
                iconDelete = value;
                // Only updates items already added; items added later pick up DeleteIcon inside
                // AddAudio.
                for (int i = 0; i < Audios.Count; i++)
                {
                    Audios[i].iconDelete.Icon = value;
                }
            }
        }

        /// <summary>
        /// When true, the action area is hidden once the limit is reached; when false it stays
        /// visible with the disabled background colour.
        /// </summary>
        private bool bAutoHideActionArea = true;
        public bool AutoHideActionArea
        {
            get
            {
                return bAutoHideActionArea;
            }
            set
            {
                bAutoHideActionArea = value;
                RefreshActionArea();
            }
        }

        private talrarelStackLayout layoutRollStack = new talrarelStackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            Spacing = 1,
            Padding = new Thickness(1, 0, 0, 0)
        };
        /// <summary>
        /// False hides the action area whatever the count or limit.
        /// </summary>
        private bool bHasActionArea = true;
        public bool HasActionArea
        {
            get
            {
                return bHasActionArea;
            }
            set
            {
                bHasActionArea = value;
                RefreshActionArea();
            }
        }

        /// <summary>
        /// Applied to existing items here and to new items in AddAudio.
        /// </summary>
        private bool bHasDeleteIcon = true;
        public bool HasDeleteIcon
        {
            get
            {
                return bHasDeleteIcon;
            }
            set
            {
                bHasDeleteIcon = value;
                for (int i = 0; i < Audios.Count; i++)
                {
                    Audios[i].iconDelete.IsVisible = value;
                }
            }
        }

        private bool bHideAddNewIcon;        
        public bool HideAddNewIcon
        {
            get
            {
                return bHideAddNewIcon;
            }
            set
            {
                bHideAddNewIcon = value;

                // Setting true runs the add handler, so the add icon is hidden and the recorder
                // shown at once, unless the limit is already reached; setting false only stores
                // the flag.
                if(value)
                {
                    AddNewIcon_IconClicked(this, null);
                }
            }
        }

        /// <summary>
        /// Shows "count/max" when a limit is set, otherwise just the count.
        /// </summary>
        talrarelLabel counter = new talrarelLabel
        {
            LabelType = LabelTypes.Caption,
            HorizontalOptions = LayoutOptions.End,
            IsVisible = true,
        };

        public bool IsCounterVisible
        {
            get
            {
                return counter.IsVisible;
            }
            set
            {
                counter.IsVisible = value;
            }
        }

        public talrarelAudioRoll()
        {
            Spacing = 0;

            ScrollView sv = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
                Content = layoutRollStack
            };

            // On platforms other than iOS, each size change of the roll scrolls to an offset of
            // the roll width plus the action area width, which keeps the newest, rightmost clip in
            // view.
            if (Device.RuntimePlatform != Device.iOS)
            {
                layoutRollStack.SizeChanged += (a, b) =>
                {
                    sv.ScrollToAsync(layoutRollStack.Width + layoutActionStack.Width, 0, true);
                };
            }

            // Theme styles
            if (talrarelConfigurations.ApplyTheme)
            {                
                // Container
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor)) sv.BackgroundColor = talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor.GetColor();

                // Sizes below come from theme strings; Double.Parse and bool.Parse throw if a
                // string is not a valid number or boolean.
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor)) layoutActionStack.BackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor.GetColor();
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaHeight)) layoutActionStack.HeightRequest = Double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaHeight);
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaWidth)) layoutActionStack.WidthRequest = Double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaWidth);

                // Goes through the property so RefreshActionArea runs; with no clips and no limit
                // yet, the action area stays visible.
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.AutoHideActionArea)) AutoHideActionArea = bool.Parse(talrarelStyle.Roll.DefaultValues.AutoHideActionArea);

                // Action icon area
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
                {
                    // The add icon and the recorder's tile get the same styling so swapping
                    // between them does not change the look.
                    iconAddNew.IconSize = Double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize);
                    audioRecorder.IconTileAudio.IconSize = Double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize);
                }
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor))
                {
                    iconAddNew.IconColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconColor.GetColor();
                    audioRecorder.IconTileAudio.IconColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconColor.GetColor();
                }
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor))
                {
                    iconAddNew.IconBackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor.GetColor();
                    audioRecorder.IconTileAudio.BackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor.GetColor();
                }
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape))
                {
                    iconAddNew.IconShape = talrarelStyle.Roll.DefaultValues.ActionAreaIconShape.GetShape();
                    audioRecorder.IconTileAudio.TileShape = talrarelStyle.Roll.DefaultValues.ActionAreaIconShape.GetShape();
                }
            }

            // Action area and scroll view share one horizontal row, so the action area sits to the
            // left of the clips.
            talrarelStackLayout StackMain = new talrarelStackLayout { Children = { layoutActionStack, sv }, BackgroundColor = Color.Transparent, Spacing = 0, Padding = 0, Orientation = StackOrientation.Horizontal };
            Children.Add(StackMain);

            talrarelBoxView seperator = new talrarelBoxView
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = 0
            };

            // Seperator line
            if (talrarelConfigurations.ApplyTheme)
            {
                // Title text color
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Text.Caption.TextColor)) seperator.Color = talrarelStyle.Text.Caption.TextColor.GetColor();

                // Seperator line                
                if (!String.IsNullOrWhiteSpace(talrarelStyle.Input.DefaultValues.InactiveBorderWeight))
                {
                    seperator.HeightRequest = Double.Parse(talrarelStyle.Input.DefaultValues.InactiveBorderWeight);
                }
            }

            // The divider and then the counter are stacked under the row.
            Children.Add(seperator);
            Children.Add(counter);

            layoutActionStack.Children.Add(iconAddNew);
            layoutActionStack.Children.Add(audioRecorder);

            iconAddNew.VerticalOptions = LayoutOptions.CenterAndExpand;
            iconAddNew.HorizontalOptions = LayoutOptions.CenterAndExpand;

            iconAddNew.IconClicked += AddNewIcon_IconClicked;

            // Recording completion turns a file into a clip; playback completion resets the play
            // icons.
            audioRecorder.OnRecordingComplete += AudioRecorder_OnRecordingComplete;
            audioRecorder.OnPlayingComplete += AudioRecorder_OnPlayingComplete;
        }

        /// <summary>
        /// One flag for the whole roll, because one recorder plays every clip; tapping any tile
        /// while it is true stops playback instead of starting the tapped clip.
        /// </summary>
        bool bIsPlaying = false;
        private void AddNewIcon_IconClicked(object sender, EventArgs e)
        {
            // Does nothing once the limit is reached, so no recorder opens for a clip that
            // AddAudio would drop.
            if (Audios.Count >= MaxAudios && MaxAudios != 0)
            {
                return;
            }

            // Any recording or playback in progress is stopped before the recorder is reused for a
            // new recording.
            if (audioRecorder.IsRecording)
            {
                audioRecorder.StopRecording();
            }

            if (audioRecorder.IsPlaying)
            {
                audioRecorder.StopPlaying();
            }

            // Clears the file left over from playing a clip, so the recorder starts empty.
            audioRecorder.AudioFile = "";
            iconAddNew.IsVisible = false;
            audioRecorder.IsVisible = true;
        }

        private void AudioRecorder_OnRecordingComplete(object sender, EventArgs e)
        {
            // The path is read before the recorder is cleared; an empty or whitespace path adds
            // nothing, but the add icon comes back either way.
            String tempFile = audioRecorder.AudioFile;
            audioRecorder.AudioFile = "";
            audioRecorder.IsVisible = false;
            iconAddNew.IsVisible = true;

            if (!String.IsNullOrWhiteSpace(tempFile))
            {
                AddAudio(tempFile);
            }
        }

        /// <summary>
        /// Which clip was playing is not tracked, so every tile is reset to the play icon.
        /// </summary>
        private void AudioRecorder_OnPlayingComplete(object sender, EventArgs e)
        {
            bIsPlaying = false;
            for (int i = 0; i < Audios.Count; i++)
            {
                Audios[i].IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
            }
        }
        
        public event EventHandler<AudioRollEventArgs> AudioClicked;

        /// <summary>
        /// Each item goes through AddAudio, so items past the limit are dropped silently.
        /// </summary>
        public void AddAudios(List<AudioRollItem> AudioList)
        {
            foreach(AudioRollItem ari in AudioList)
            {
                AddAudio(ari);
            }
        }

        public void AddAudio(String audioFile)
        {
            // Checked before reading the duration so no file is opened for a clip that would be
            // dropped.
            if (Audios.Count >= MaxAudios && MaxAudios != 0)
            {
                return;
            }

            AudioRollItem ari = new AudioRollItem();
            ari.AudioFile = audioFile;
            // Setting Duration also writes the mm:ss text under the tile.
            ari.Duration = talrarelAudioRecorder.GetDuration(audioFile);
            AddAudio(ari);
        }

        public void AddAudio(AudioRollItem audioRollItem)
        {
            // Full roll: the item is dropped and nothing changes.
            if (Audios.Count >= MaxAudios && MaxAudios != 0)
            {
                return;
            }

            // Get Theme style
            if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize))
            {
                // These item styles are applied whenever the theme strings are set, whether or not
                // ApplyTheme is on.
                audioRollItem.IconTileAudio.IconSize = Double.Parse(talrarelStyle.Roll.DefaultValues.ActionAreaIconSize);
            }
            if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconColor))
            {
                audioRollItem.IconTileAudio.IconColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconColor.GetColor();
            }
            if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor))
            {
                audioRollItem.IconTileAudio.BackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor.GetColor();
            }
            if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaIconShape))
            {
                audioRollItem.IconTileAudio.TileShape = talrarelStyle.Roll.DefaultValues.ActionAreaIconShape.GetShape();
            }
            if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor))
            {
                audioRollItem.itemContainer.BackgroundColor = talrarelStyle.Roll.DefaultValues.ItemBackgroundColor.GetColor();
            }
                       

            // The tile is measured against the container's size so it can be centred; with a
            // 100-wide container and a 60-wide tile, x = 100/2 - 60/2 = 20.
            Func<RelativeLayout, double> getAudioWidth = parent => audioRollItem.IconTileAudio.Measure(parent.Width, parent.Height).Request.Width;
            Func<RelativeLayout, double> getAudioHeight = parent => audioRollItem.IconTileAudio.Measure(parent.Width, parent.Height).Request.Height;

            audioRollItem.itemContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            audioRollItem.itemContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            audioRollItem.itemContainer.Children.Add(audioRollItem.IconTileAudio,
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Width / 2 - getAudioWidth(parent) / 2;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return parent.Height / 2 - getAudioHeight(parent) / 2;
                })
            );

            // The new item's index is its position after adding; the third clip gets 2.
            Audios.Add(audioRollItem);
            audioRollItem.AudioIndex = Audios.Count - 1;
            audioRollItem.IconTileAudio.Tag = (Audios.Count - 1).ToString();
            // Each tap points the shared recorder at this clip's file, then toggles playback using
            // the roll-wide flag.
            audioRollItem.IconTileAudio.TileClicked += (o, e) =>
            {
                audioRecorder.AudioFile = audioRollItem.AudioFile;
                
                if (bIsPlaying)
                {
                    bIsPlaying = false;
                    audioRecorder.StopPlaying();
                    audioRollItem.IconTileAudio.TileIcon = IconSet.md_Play_Arrow;
                }
                else
                {
                    bIsPlaying = true;
                    audioRecorder.StartPlaying();
                    audioRollItem.IconTileAudio.TileIcon = IconSet.md_Stop;
                }

                AudioRollEventArgs args = new AudioRollEventArgs();
                // AudioIndex is renumbered by RemoveAudio, so the event reports the clip's current
                // position.
                args.AudioIndex = audioRollItem.AudioIndex;

                AudioClicked?.Invoke(this, args);
            };

            // Delete icon
            audioRollItem.iconDelete.Icon = DeleteIcon;
            // The handler reads the index from this Tag when clicked, not from a captured value,
            // because RemoveAudio rewrites the Tag of later items; after deleting clip 0 of 3, the
            // other two carry tags 0 and 1.
            audioRollItem.iconDelete.Tag = (Audios.Count - 1).ToString();
            audioRollItem.iconDelete.IconClicked += (a, b) =>
            {
                AudioRollEventArgs args = new AudioRollEventArgs();
                args.AudioIndex = Int32.Parse(audioRollItem.iconDelete.Tag);

                RemoveAudio(args.AudioIndex);

                // Raised after removal, so handlers get the position the clip used to hold, and
                // the file is already deleted.
                DeleteIconClicked?.Invoke(this, args);
            };
            audioRollItem.iconDelete.IsVisible = HasDeleteIcon;
            audioRollItem.itemContainer.Children.Add(audioRollItem.iconDelete,
                Constraint.RelativeToParent(parent =>
                {
                    // Pins the delete icon to the top-right corner: x is the container width minus
                    // the icon size, y is 0.
                    return audioRollItem.itemContainer.Width - audioRollItem.iconDelete.IconSize;
                }),
                Constraint.RelativeToParent(parent =>
                {
                    return 0;
                })
            );

            // Appended last, matching the position just given to the item in Audios.
            layoutRollStack.Children.Add(audioRollItem.itemContainer);

            RefreshActionArea();
            RefreshCount();
        }

        /// <summary>
        /// With 2 clips and a limit of 5 the text is "2/5"; with no limit it is "2".
        /// </summary>
        public void RefreshCount()
        {
            if (MaxAudios > 0)
            {
                counter.Text = Audios.Count.ToString() + "/" + MaxAudios.ToString();
                return;
            }

            counter.Text = Audios.Count.ToString();
        }
        
        /// <summary>
        /// Three states: no action area, full (disabled colour, hidden only if AutoHideActionArea),
        /// or open (normal colour, visible).
        /// </summary>
        public void RefreshActionArea()
        {
            if(HasActionArea)
            {
                if (Audios.Count >= MaxAudios && MaxAudios != 0)
                {
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor))
                    {
                        // The disabled colour is only set when the theme defines it; otherwise the
                        // current background stays.
                        layoutActionStack.BackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor.GetColor();
                    }

                    layoutActionStack.IsVisible = !AutoHideActionArea;
                }
                else
                {
                    // Restores the normal colour after the roll drops back below its limit.
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                    {
                        layoutActionStack.BackgroundColor = talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor.GetColor();
                    }

                    layoutActionStack.IsVisible = true;
                }
            }
            else
            {
                layoutActionStack.IsVisible = false;
            }
            
        }

        /// <summary>
        /// Deletes the clip's file through the platform IFileSystem service, starts a shrink
        /// animation on its tile, then removes the item from Audios and its container from the row
        /// at the same index.
        /// </summary>
        public void RemoveAudio(int audioIndex)
        {
            // Out-of-range indexes, including any index on an empty roll, are ignored.
            if (audioIndex < 0 || audioIndex > Audios.Count - 1)
            {
                return;
            }

            // Delete the audio file
            DependencyService.Get<IFileSystem>().DeleteFile(Audios[audioIndex].AudioFile);

            // Hide the thumbnail
            Xamarin.Forms.ViewExtensions.ScaleTo(Audios[audioIndex].IconTileAudio, 0.1, 250, Easing.Linear);

            // Remove from memory
            Audios.RemoveAt(audioIndex);

            // Remove the thumbnail
            layoutRollStack.Children.RemoveAt(audioIndex);

            // Recorrect the remaining items
            for (int i = audioIndex; i < Audios.Count; i++)
            {
                // Only items after the removed one shift down, so only they need a new index and
                // delete Tag.
                Audios[i].AudioIndex = i;
                Audios[i].iconDelete.Tag = i.ToString();
            }

            // Removal may bring the count below the limit, so the action area and counter are
            // refreshed.
            RefreshActionArea();
            RefreshCount();
        }

        public event EventHandler<AudioRollEventArgs> DeleteIconClicked;

        /// <summary>
        /// AudioIndex has an internal setter, so only code in this assembly fills it in.
        /// </summary>
        public class AudioRollEventArgs : EventArgs
        {
            public int AudioIndex { get; internal set; }
        }

        /// <summary>
        /// One clip: its file path, duration, play/stop tile, delete icon and the RelativeLayout
        /// that holds tile and icon.
        /// </summary>
        public class AudioRollItem
        {
            public AudioRollItem()
            {
                if (talrarelConfigurations.ApplyTheme)
                {
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor)) IconTileAudio.BackgroundColor = talrarelStyle.Roll.DefaultValues.ItemBackgroundColor.GetColor();
                    // The container takes the tile's themed height and width so the tile fills it.
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemHeight))
                    {
                        IconTileAudio.HeightRequest = Double.Parse(talrarelStyle.Roll.DefaultValues.ItemHeight);
                        itemContainer.HeightRequest = IconTileAudio.HeightRequest;
                    }
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemWidth))
                    {
                        IconTileAudio.WidthRequest = Double.Parse(talrarelStyle.Roll.DefaultValues.ItemWidth);
                        itemContainer.WidthRequest = IconTileAudio.WidthRequest;
                    }

                    // Delete icon styling only applies when ApplyTheme is on; otherwise the red
                    // 20-unit defaults below stay.
                    iconDelete.Padding = 1;
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor)) iconDelete.IconBackgroundColor = talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor.GetColor();
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconColor)) iconDelete.IconColor = talrarelStyle.Roll.DefaultValues.ItemIconColor.GetColor();
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconSize)) iconDelete.IconSize = Double.Parse(talrarelStyle.Roll.DefaultValues.ItemIconSize);
                    if (!String.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemIconShape)) iconDelete.IconShape = talrarelStyle.Roll.DefaultValues.ItemIconShape.GetShape();
                }
            }

            /// <summary>
            /// Position in Audios; set by AddAudio and renumbered by RemoveAudio.
            /// </summary>
            internal int AudioIndex = 0;
            internal double duration = 0;
            internal double Duration
            {
                get
                {
                    return duration;
                }
                set
                {
                    // Adds the seconds to a zero DateTime and shows minutes and seconds only; 75
                    // becomes "01:15", and 3725 becomes "02:05" because the hour is dropped.
                    duration = value;

                    var dtFrom = new DateTime();
                    dtFrom = dtFrom.AddSeconds(duration);
                    IconTileAudio.Text = dtFrom.ToString("mm:ss");
                }
            }
            /// <summary>
            /// Path used for playback and deleted from disk when the clip is removed.
            /// </summary>
            public String AudioFile = "";
            internal RelativeLayout itemContainer = new RelativeLayout();
            /// <summary>
            /// Starts with the play icon and "00:00" until Duration is set.
            /// </summary>
            public talrarelIconTile IconTileAudio = new talrarelIconTile
            {
                TileIcon = IconSet.md_Play_Arrow,
                TextPosition = talrarelIconTile.TextPositions.OutsideBelowIcon,
                Text = "00:00",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(1, 0, 1, 0),
                Margin = new Thickness(1, 0, 1, 0),
            };
            internal talrarelIcon iconDelete = new talrarelIcon("FontAwesome.otf")
            {
                IconSize = 20,
                IconColor = Color.Red,
                Icon = IconSet.md_Delete
            };
        }
    }
}
