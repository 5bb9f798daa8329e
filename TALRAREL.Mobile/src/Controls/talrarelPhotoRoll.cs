/*
 * Builds a horizontal photo strip: a camera and gallery action area on the left, a scrolling row
 * of photo tiles, a divider line and a count label below. Photos come from the action icons or
 * from the AddPhoto overloads. Each photo is kept in Photos and shown as a container in RollStack
 * at the same index. When MaxPhotos is above zero, placeholder tiles fill the empty slots, and
 * each new photo replaces the first one. Removing a photo shifts the later photos down, renumbers
 * their index tags and refreshes the action area and the counter, which all read the shared Photos
 * list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Util;

namespace TALRAREL.Mobile.Controls
{
    public class talrarelPhotoRoll : talrarelStackLayout
    {
        /// <summary>
        /// The index is set through the internal field, so only this assembly can fill it in;
        /// handlers read it through PhotoIndex.
        /// </summary>
        public class PhotoRollEventArgs : EventArgs { internal int photoIndex; public int PhotoIndex { get { return photoIndex; } } }
        public event EventHandler<PhotoRollEventArgs> PhotoClicked;
        public event EventHandler<PhotoRollEventArgs> PhotoIconClicked;
        public class PhotoRollItem
        {
            public string PhotoDescription;
            public string ImageFilePath;
            public PhotoSourceTypes PhotoSourceType;
            /// <summary>
            /// Each item owns its own image and delete-icon instances, because a view can sit in
            /// only one container.
            /// </summary>
            public talrarelImage Photo = new talrarelImage();
            /// <summary>
            /// Holds the photo and its icon overlay; this container, not the photo, is what goes
            /// into RollStack.
            /// </summary>
            internal RelativeLayout itemContainer = new RelativeLayout();
            internal talrarelIcon PhotoIcon = new talrarelIcon("FontAwesome.otf")
            {
                IconSize = 20,
                IconColor = Color.Red,
                Icon = IconSet.md_Delete,
            };

            public PhotoRollItem()
            {   
                // Theme values are parsed with double.Parse and bool-free helpers, so a themed
                // size that is not a number throws here and no item can be built.
                if (BaseApp.talrarelConfigurations.ApplyTheme) 
                {
                    //Apply Individual Photo Primary Styles
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemBackgroundColor)) { Photo.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemBackgroundColor); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight)) 
                    { 
                        Photo.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight); 
                        // The container copies the photo size so the icon overlay, placed relative
                        // to the photo width, lines up with the tile.
                        itemContainer.HeightRequest = Photo.HeightRequest;
                    }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth)) 
                    { 
                        Photo.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth);
                        itemContainer.WidthRequest = Photo.WidthRequest;
                    }
                    //Apply Individual Photo Icon Styles
                    PhotoIcon.Padding = 1;
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIcon)) { PhotoIcon.Icon = GetEnum<IconSet>(Theme.talrarelStyle.Roll.DefaultValues.ItemIcon); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor)) { PhotoIcon.IconBackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemIconBackgroundColor); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconColor)) { PhotoIcon.IconColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ItemIconColor); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconSize)) { PhotoIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemIconSize); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemIconShape)) { PhotoIcon.IconShape = GetShape(Theme.talrarelStyle.Roll.DefaultValues.ItemIconShape); }

                }
            }
        }
        public enum PhotoSourceTypes
        {
            None,
            Camera,
            Gallery
        }
        /// <summary>
        /// Index i here always matches child i of RollStack for every added photo, which the
        /// removal code relies on.
        /// </summary>
        public List<PhotoRollItem> Photos { get; } = new List<PhotoRollItem>();

        /// <summary>
        /// Holds the photo containers first and then any placeholder tiles, scrolled horizontally
        /// inside the constructor's ScrollView.
        /// </summary>
        talrarelStackLayout RollStack = new talrarelStackLayout()
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            Spacing = 1,
            Padding = new Thickness(left: 1, right: 0, top: 0, bottom: 0)
        };
        /// <summary>
        /// Action area with the camera and gallery icons; RefreshActionArea hides it or recolours
        /// it when the roll is full.
        /// </summary>
        talrarelStackLayout ActionStack = new talrarelStackLayout
        {
            HeightRequest = 100,
            WidthRequest = 100,
            BackgroundColor = Color.LightGray,
            Spacing = 0,
            Padding = 0,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand
        };

        talrarelIcon GalleryIcon = new talrarelIcon("FontAwesome.otf")
        {
            IconBackgroundColor = Color.Transparent,
            IconSize = 25,
            Icon = IconSet.md_Photo_Library,
            IconColor = Color.CornflowerBlue,
            Padding = 0,
            IconPadding = 0,
        };
        talrarelIcon CameraIcon = new talrarelIcon("FontAwesome.otf")
        {
            IconBackgroundColor = Color.Transparent,
            IconSize = 25,
            Icon = IconSet.md_Photo_Camera,
            IconColor = Color.CornflowerBlue,
            Padding = 0,
            IconPadding = 0,

        };
        bool hasactionArea = true;
        bool hasPhotoicon = true;

        talrarelLabel counter = new talrarelLabel()
        {
            LabelType = LabelTypes.Caption,
            HorizontalOptions = LayoutOptions.End,
            IsVisible = true,
        };
        /// <summary>
        /// Zero means no limit; every capacity check in this class tests MaxPhotos != 0 before
        /// comparing.
        /// </summary>
        int maxPhotos;
        /// <summary>
        /// Reused by the photo-click handlers, which build a new instance for each click.
        /// </summary>
        PhotoRollEventArgs pre;
        /// <summary>
        /// Icon given to each new photo's overlay in AddPhoto; changing PhotoIcon also updates the
        /// photos already added.
        /// </summary>
        IconSet photoicon = IconSet.md_Delete;
        bool autohideActionArea = true;

        public StackOrientation PhotoRollIconOrientation { get { return ActionStack.Orientation; } set { ActionStack.Orientation = value; } }
        public int MaxPhotos
        {
            get { return maxPhotos; }
            set
            {
                // A negative value, or one below the current photo count, is ignored without
                // error. With 3 photos, setting 2 leaves the limit as it was, while setting 5 is
                // accepted.
                if (this.Photos.Count <= value && value >= 0)
                {
                    maxPhotos = value;
                    if (MaxPhotos > 0)
                    {
                        // Adds placeholder tiles until RollStack holds MaxPhotos children, so the
                        // empty slots become visible.
                        DisplayPlaceholder();
                    }
                    RefreshActionArea();
                    RefreshCount();
                }
            }
        }
        public IconSet PhotoIcon
        {
            get { return photoicon; }
            set
            {
                photoicon = value;
                for (int i = 0; i < Photos.Count; i++)
                {
                    Photos[i].PhotoIcon.Icon = value;
                }
            }
        }
        /// <summary>
        /// Each setter that changes what the action area shows calls RefreshActionArea, so the area
        /// matches the new setting at once.
        /// </summary>
        public bool AutoHideActionArea { get { return autohideActionArea; } set { autohideActionArea = value; RefreshActionArea(); } }

        public bool HasActionArea { get { return hasactionArea; } set { hasactionArea = value; RefreshActionArea(); } }
        /// <summary>
        /// Only items already in Photos are updated here; AddPhoto gives later items the current
        /// HasPhotoIcon value.
        /// </summary>
        public bool HasPhotoIcon { get { return hasPhotoicon; } set { hasPhotoicon = value; for (int i = 0; i < Photos.Count; i++) { Photos[i].PhotoIcon.IsVisible = value; } } }
        public bool IsCounterVisible { get { return counter.IsVisible; } set { counter.IsVisible = value; } }

        public talrarelPhotoRoll()
        {
            // The outer layout stacks three rows: the action area beside the scrolling roll, then
            // the divider, then the counter.
            Spacing = 0;
            talrarelStackLayout stacklay = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            ScrollView scrollView = new ScrollView() { Orientation = ScrollOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            stacklay.Children.Add(scrollView);

            scrollView.Content = RollStack;

            // On Android the roll scrolls to its far end whenever its size changes, which keeps
            // the newest tile in view. The scroll call is not awaited.
            RollStack.SizeChanged += (a, c) =>
            {
               if(Device.RuntimePlatform == Device.Android)
               {
                     scrollView.ScrollToAsync(RollStack.Width + ActionStack.Width, 0, true);
               }
            };
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor)) { stacklay.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor); }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor)) { ActionStack.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor); }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaHeight)) { ActionStack.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaHeight); }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaWidth)) { ActionStack.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaWidth); }
                // This goes through the property setter, so RefreshActionArea already runs while
                // the constructor is still building the layout.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.AutoHideActionArea)) { AutoHideActionArea = bool.Parse(Theme.talrarelStyle.Roll.DefaultValues.AutoHideActionArea); }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize)) 
                { 
                    CameraIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize); 
                    GalleryIcon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize); 
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor)) 
                { 
                    CameraIcon.IconColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor); 
                    GalleryIcon.IconColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconColor); 
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor)) 
                { 
                    CameraIcon.IconBackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor); 
                    GalleryIcon.IconBackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconBackgroundColor); 
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape)) 
                { 
                    CameraIcon.IconShape = GetShape(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape); 
                    GalleryIcon.IconShape = GetShape(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconShape); 
                }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.CameraIcon)) { CameraIcon.Icon = GetEnum<IconSet>(Theme.talrarelStyle.Roll.Photo.CameraIcon); }
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.GalleryIcon)) { GalleryIcon.Icon = GetEnum<IconSet>(Theme.talrarelStyle.Roll.Photo.GalleryIcon); }
            }

            // ActionStack is added before stacklay, so the camera and gallery icons sit to the
            // left of the photo strip.
            talrarelStackLayout outermostTable = new talrarelStackLayout { BackgroundColor = Color.Transparent, Spacing = 0, Padding = 0, Orientation = StackOrientation.Horizontal };
            outermostTable.Children.Add(ActionStack);
            outermostTable.Children.Add(stacklay);

            this.Children.Add(outermostTable);
            talrarelBoxView boxView = new talrarelBoxView()
            {
                DisplayType = talrarelBoxView.DisplayTypes.HorizontalDivider,
                Margin = 0
            };
            if (BaseApp.talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Text.Caption.TextColor)) { boxView.Color = GetColor(Theme.talrarelStyle.Text.Caption.TextColor); }
                // The divider takes the input border weight as its height, so it matches the
                // inactive border of other themed inputs.
                if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight)) { boxView.HeightRequest = double.Parse(Theme.talrarelStyle.Input.DefaultValues.InactiveBorderWeight); }
            }
            this.Children.Add(boxView);
            this.Children.Add(counter);

            ActionStack.Children.Add(CameraIcon);
            ActionStack.Children.Add(GalleryIcon);

            CameraIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            CameraIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;

            GalleryIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            GalleryIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Both handlers go through the same capacity check as AddPhoto, so a full roll opens
            // neither the camera nor the gallery.
            CameraIcon.IconClicked += CameraIcon_IconClicked;
            GalleryIcon.IconClicked += GalleryIcon_IconClicked;
        }

        private async void GalleryIcon_IconClicked(object sender, EventArgs e)
        {
            // When the roll is full, this returns before any gallery UI is shown.
            if (Photos.Count >= MaxPhotos && MaxPhotos != 0) { return; }


            talrarelCamera camera = new talrarelCamera();
            await camera.ShowGallery();
            // When the gallery yields no picture, nothing is added.
            if (camera.Picture == null) { return; }
            AddPhoto(camera.Picture, "", camera.FilePath, PhotoSourceTypes.Gallery);
        }

        private async void CameraIcon_IconClicked(object sender, EventArgs e)
        {
            if (Photos.Count >= MaxPhotos && MaxPhotos != 0) { return; }

            talrarelCamera camera = new talrarelCamera();
            await camera.TakePicture();
            if (camera.Picture == null) { return; }
            AddPhoto(camera.Picture, "", camera.FilePath, PhotoSourceTypes.Camera);
        }

        /// <summary>
        /// Each item goes through the capacity check in AddPhoto, so items past MaxPhotos are
        /// dropped without error.
        /// </summary>
        public void AddPhotos(List<PhotoRollItem> PhotoList)
        {
            foreach (var p in PhotoList)
            {
                AddPhoto(p);
            }
        }

        void DisplayPlaceholder()
        {
            // The count includes photo containers as well as existing placeholders. With 2 photos
            // and MaxPhotos 5, it adds 3 tiles; when the roll is full or MaxPhotos is 0, it adds
            // none.
            while (RollStack.Children.Count < MaxPhotos)
            {
                talrarelStackLayout stacklay = new talrarelStackLayout();
                talrarelIcon icon = new talrarelIcon("FontAwesome.otf")
                {
                    Icon = IconSet.md_Image,
                    IconSize = 50,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IconBackgroundColor = Color.Transparent,
                };
                stacklay.Children.Add(icon);

                if (BaseApp.talrarelConfigurations.ApplyTheme) { 
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderBackgroundColor))
                    {
                       stacklay.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderBackgroundColor); 
                    }else { stacklay.BackgroundColor = GetColor(Theme.talrarelStyle.Variables.Colors.DisabledText); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight)) { stacklay.HeightRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemHeight); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth)) { stacklay.WidthRequest = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ItemWidth); }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderColor)) { icon.IconColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.PlaceHolderColor); }
                    else { icon.IconColor = Color.White; }
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize)) 
                    { 
                        // The placeholder glyph is twice the action icon size; a themed size of 25
                        // gives 50, the same as the default.
                        icon.IconSize = double.Parse(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaIconSize) * 2; 
                    }
                }
                RollStack.Children.Add(stacklay);

            }
        }

        public void AddPhoto(ImageSource photoSource, string photoDescription = "", string imagefilepath = "", PhotoSourceTypes source = PhotoSourceTypes.None)
        {
            // Returns before creating an item, so a full roll builds nothing.
            if(Photos.Count >= MaxPhotos && MaxPhotos != 0) { return; }
            PhotoRollItem Item = new PhotoRollItem();
            Item.Photo.Source = photoSource;
            Item.PhotoDescription = photoDescription;
            Item.ImageFilePath = imagefilepath;
            Item.PhotoSourceType = source;
            AddPhoto(Item);
        }

        public void AddPhoto(PhotoRollItem photoRollItem)
        {
            if(Photos.Count >= MaxPhotos && MaxPhotos != 0) { return; }
            // Taken before Photos.Add, so this is the zero-based slot the new photo takes in both
            // Photos and RollStack.
            int currentCount = Photos.Count;
            photoRollItem.itemContainer.Children.Add(photoRollItem.Photo,
                Constraint.RelativeToParent((parent) => { return 0; }));

            Photos.Add(photoRollItem);
            // The index is stored as text in Tag and parsed back at click time. Removals renumber
            // the tags, so a click always reports the photo's current position.
            photoRollItem.Photo.Tag = (Photos.Count - 1).ToString();
            // Unlike most theme values in this class, the aspect does not depend on ApplyTheme; it
            // applies whenever the theme value is not blank.
            if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.Photo.Aspect))
            {
                photoRollItem.Photo.Aspect = GetEnum<Aspect>(Theme.talrarelStyle.Roll.Photo.Aspect);
            }
            photoRollItem.Photo.Clicked += (a, c) =>
            {
                pre = new PhotoRollEventArgs();
                pre.photoIndex = int.Parse(photoRollItem.Photo.Tag);
                PhotoClicked?.Invoke(this, pre);
            };

            photoRollItem.PhotoIcon.Icon = PhotoIcon;
            photoRollItem.PhotoIcon.Tag = (Photos.Count - 1).ToString();

            // Tapping the overlay icon starts the animated removal. PhotoIconClicked is raised
            // only after the photo is gone.
            photoRollItem.PhotoIcon.IconClicked += (a, c) =>
            {
                pre = new PhotoRollEventArgs();
                pre.photoIndex = int.Parse(photoRollItem.PhotoIcon.Tag);
                RemovePhoto(pre.PhotoIndex);
            };
            photoRollItem.PhotoIcon.IsVisible = HasPhotoIcon;
            // Places the icon at the photo's top-right corner: x is the photo width minus the icon
            // width, and y is 0.
            photoRollItem.itemContainer.Children.Add(photoRollItem.PhotoIcon,
                Constraint.RelativeToParent((parent) => { return photoRollItem.Photo.Width - photoRollItem.PhotoIcon.Width; }),
                Constraint.RelativeToParent((parent) => { return 0; }));


            // This replaces the placeholder in the new photo's slot. With MaxPhotos 3 and one
            // photo, RollStack is [photo, placeholder, placeholder]; currentCount is 1, so the
            // tile at 1 gives way to the new container.
            if (MaxPhotos > 0 && currentCount < MaxPhotos)
            {
                RollStack.Children.RemoveAt(currentCount);
                RollStack.Children.Insert(currentCount, photoRollItem.itemContainer);
            }
            else if (MaxPhotos == 0)//if no limit
            {
                // With no limit there are no placeholders to replace, so the container is simply
                // appended.
                RollStack.Children.Add(photoRollItem.itemContainer);
            }
            //Refresh Action Area
            RefreshActionArea();

            //Refresh counter
            RefreshCount();
        }

        public void RefreshActionArea()
        {//AutoHide Action Area
            // HasActionArea false always hides the area, whatever the photo count.
            if (HasActionArea)
            {
                // This is the same full test used by AddPhoto and the icon handlers: at least
                // MaxPhotos photos, with a nonzero limit.
                if (Photos.Count >= MaxPhotos && MaxPhotos != 0)
                {
                    // The disabled and normal colours are read from the theme even when ApplyTheme
                    // is off. A blank theme value leaves the current colour as it is.
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor))
                    {
                        ActionStack.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaDisabledBackgroundColor);
                    }
                    // With AutoHideActionArea off, a full roll keeps the area visible and only
                    // shows the disabled colour.
                    if (AutoHideActionArea)
                    {
                        ActionStack.IsVisible = false;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor))
                    {
                        ActionStack.BackgroundColor = GetColor(Theme.talrarelStyle.Roll.DefaultValues.ActionAreaBackgroundColor);
                    }
                    ActionStack.IsVisible = true;
                }
            }
            else { ActionStack.IsVisible = false; }
        }

        public void RefreshCount()
        {
            if (MaxPhotos > 0)
            {
                // Shows "2/5" for two photos with a limit of five.
                counter.Text = Photos.Count.ToString() + "/" + MaxPhotos.ToString();
            }
            else
            {
                // With no limit, the label shows just the count, or stays empty while there are no
                // photos.
                counter.Text = Photos.Count > 0 ? Photos.Count.ToString() : "";
            }
        }

        /// <summary>
        /// Remove photo with animation
        /// </summary>
        /// <param name="PhotoIndex">Index of the photo to remove</param>
        public async void RemovePhoto(int PhotoIndex)
        {
            // An out-of-range index returns at once, with no animation and no event.
            if (PhotoIndex < 0 || PhotoIndex > Photos.Count - 1)
            {
                return;
            }
            PhotoRollItem item = Photos[PhotoIndex];
            // The photo shrinks to a tenth of its size over 250 ms before it is taken out of the
            // layout.
            await item.Photo.ScaleTo(0.1, 250, Xamarin.Forms.Easing.Linear);
            // Other removals can finish during the await and shift the list, so the item is looked
            // up again. If it is already gone, the method stops without a second removal or an
            // event.
            PhotoIndex = Photos.IndexOf(item);
            if (PhotoIndex < 0) { return; }
            RemovePhotoWOAnimation(PhotoIndex);
            if (MaxPhotos > 0)
            {
                // Refills the slot at the end of the roll that the removal freed, so the number of
                // tiles stays at MaxPhotos.
                DisplayPlaceholder();
            }

            // The event carries the index this call removed.
            PhotoIconClicked?.Invoke(this, new PhotoRollEventArgs { photoIndex = PhotoIndex });
        }

        /// <summary>
        /// Removes a photo at once, with no animation, no placeholder refill and no event;
        /// RemovePhoto adds the refill and the event around it.
        /// </summary>
        internal void RemovePhotoWOAnimation(int PhotoIndex)
        {
            if (PhotoIndex < 0 || PhotoIndex > Photos.Count - 1)
            {
                return;
            }
            Photos.RemoveAt(PhotoIndex);
            // Removes the same index from RollStack, which relies on photo i being child i; the
            // placeholders after the photos are never touched here.
            RollStack.Children.RemoveAt(PhotoIndex);

            // Renumbers only the photos after the removed one. Removing index 1 from three photos
            // changes the last photo's tags from "2" to "1".
            for (int i = PhotoIndex; i < Photos.Count; i++)
            {
                Photos[i].Photo.Tag = i.ToString();
                Photos[i].PhotoIcon.Tag = i.ToString();
            }
            RefreshActionArea();
            RefreshCount();
        }
    }
}
