/*
 * Shows a horizontal, scrollable strip of photo thumbnails built from Attachments, with a bottom
 * border line and a count label under it. Each photo lives in a PhotoRollItem, and index i must
 * point to the same item in both Photos and RollStack.Children, because add, replace and remove
 * apply the same index to both lists. Each image also stores its index as a string Tag. A tap
 * reads that Tag at tap time and raises PhotoTapped with the index and the attachment. RemovePhoto
 * animates the image, then UpdateRollStack removes the item and renumbers the Tags that follow it.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Controls
{
    public class FMPhotoRoll : talrarelStackLayout
    {
		public class PhotoRollEventArgs : EventArgs
		{
			/// <summary>
			/// Internal, so only the roll can set the index; subscribers can only read it through
			/// PhotoIndex.
			/// </summary>
			internal int photoIndex;
			public int PhotoIndex { get { return this.photoIndex; } }
			internal Attachment attachment;
			public Attachment Attachment { get { return this.attachment; } }
		}

		TALRAREL.Mobile.Controls.talrarelStackLayout RollStack;
		public event EventHandler<FMPhotoRoll.PhotoRollEventArgs> PhotoTapped;
		talrarelLabel counter;
		/// <summary>
		/// Kept in step with RollStack.Children. Index-based edits to one list must be made to the
		/// other as well.
		/// </summary>
		private List<PhotoRollItem> Photos { get; }

		/// <summary>
		/// The Photo image sits inside itemContainer, and the container is what goes into
		/// RollStack.
		/// </summary>
		public class PhotoRollItem
		{
			public Attachment attachment;
			public talrarelImage Photo = new talrarelImage();
			internal RelativeLayout itemContainer = new RelativeLayout();

			public PhotoRollItem()
			{
				// Sizes from the theme go to both the image and its container so they match.
				// double.Parse throws if the style value is not numeric.
				if (talrarelConfigurations.ApplyTheme)
				{
					if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor))
						this.itemContainer.BackgroundColor = Util.GetColor(talrarelStyle.Roll.DefaultValues.ItemBackgroundColor);

					if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemHeight))
					{
						this.Photo.HeightRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ItemHeight);
						this.itemContainer.HeightRequest = this.Photo.HeightRequest;
					}

					if (!string.IsNullOrWhiteSpace(talrarelStyle.Roll.DefaultValues.ItemWidth))
					{
						this.Photo.WidthRequest = double.Parse(talrarelStyle.Roll.DefaultValues.ItemWidth);
						this.itemContainer.WidthRequest = this.Photo.WidthRequest;
					}
				}
			}
		}
		/// <summary>
		/// The counter is built visible, but the constructor then sets this to false, so the count
		/// stays hidden until a caller turns it on.
		/// </summary>
		public bool IsCounterVisible
		{
			get { return this.counter.IsVisible; }
			set { this.counter.IsVisible = value; }
		}

		public FMPhotoRoll() : base()
		{
			this.Photos = new List<PhotoRollItem>();
			// Holds the item containers in index order and is the content of the horizontal
			// ScrollView.
			RollStack = new talrarelStackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				Spacing = 1,
				Padding = new Thickness(1, 0, 0, 0)
			};

			counter = new talrarelLabel
			{
				LabelType = TALRAREL.Mobile.Utils.LabelTypes.Caption,
				HorizontalOptions = LayoutOptions.End,
				IsVisible = true
			};

			this.Spacing = 0;



			var ContainerScrollView = new talrarelStackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var _ScrollView = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			ContainerScrollView.Children.Add(_ScrollView);
			_ScrollView.Content = RollStack;

			IsCounterVisible = false;
          

			RollStack.SizeChanged += (a, b) =>
			{
			};

			if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace (talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor)) 
			{
				ContainerScrollView.BackgroundColor = Util.GetColor (talrarelStyle.Roll.DefaultValues.RollAreaBackgroundColor);
			}
			#region "add drop shadow under scroll view"

			// The roll's children end up in this order: this stack (holding the scroll area),
			// shadowBox, then counter.
			var perimeterStack = new talrarelStackLayout ();

			perimeterStack.Spacing = 0;
			perimeterStack.Padding = 0;
			perimeterStack.Orientation = StackOrientation.Vertical;

			perimeterStack.BackgroundColor = Color.Transparent;
			perimeterStack.Children.Add (ContainerScrollView);


			this.Children.Add (perimeterStack);

			// Its colour comes from the caption text colour and its height from the inactive
			// border weight, when the theme supplies them.
			var shadowBox = new talrarelBoxView
			{
				DisplayType = talrarelBoxView.DisplayTypes.BOTTOM_ONLY,
				Margin = 0
				
			};

			if (talrarelConfigurations.ApplyTheme) 
			{
				if (!string.IsNullOrWhiteSpace (talrarelStyle.Text.Caption.TextColor)) 
				{
					shadowBox.Color = Util.GetColor (talrarelStyle.Text.Caption.TextColor);
				}
				if (!string.IsNullOrWhiteSpace (talrarelStyle.Input.DefaultValues.InactiveBorderWeight)) 
				{
					shadowBox.HeightRequest = double.Parse (talrarelStyle.Input.DefaultValues.InactiveBorderWeight);
				}
			}

			this.Children.Add (shadowBox);



			#endregion
			this.Children.Add(counter);
        }

		/// <summary>
		/// Appends the photos in list order, each at index -1.
		/// </summary>
		public void AddPhotos(List<Attachment> PhotoList)
		{
			foreach (var Photo in PhotoList)
			{
				this.AddPhoto(Photo);
			}
		}
		/// <summary>
		/// Data is base64. It is decoded right away, so a bad string throws here. The 200×200
		/// resize runs inside the stream delegate, whenever the image source opens it. A null Data
		/// shows the download icon instead.
		/// </summary>
		public void AddPhoto(Attachment a, int PhotoIndex = -1)
		{
			var newPhoto = new PhotoRollItem();

			if (a.Data != null)
			{
				IImageResizer imageResizer = DependencyService.Get<IImageResizer>();
				Byte[] data = Convert.FromBase64String(a.Data);
				Func<System.IO.Stream> streamDelegate = () =>
				{
					return new System.IO.MemoryStream(imageResizer.ResizeImage(data, 200, 200));
				};

				newPhoto.Photo.Source = ImageSource.FromStream(streamDelegate);
			}
			else
			{
				newPhoto.Photo.Source = "icon_download.png";
			}
			newPhoto.attachment = a;
			this.AddPhotoToStack(newPhoto, PhotoIndex);
		}
		/// <summary>
		/// With PhotoIndex &gt;= 0 the item at that index is replaced, so the index must already
		/// exist. For example, with 3 photos, index 1 swaps item 1, keeps Tag "1" and leaves the
		/// count alone. With -1 the item is appended: its Tag is the count before adding ("3"), and
		/// the counter refreshes.
		/// </summary>
		private void AddPhotoToStack(PhotoRollItem photoRollItem, int PhotoIndex = -1)
		{


			photoRollItem.itemContainer.Children.Add(photoRollItem.Photo,
					 xConstraint: Constraint.RelativeToParent((parent) => {
						 return 0;
					 })
				);
			// Worked out before Photos changes, so an appended item gets the old count as its
			// index.
			var photoTag = (PhotoIndex < 0) ? Photos.Count.ToString() : PhotoIndex.ToString();	


			if (PhotoIndex >= 0)
            {
				Photos.RemoveAt(PhotoIndex);
				Photos.Insert(PhotoIndex, photoRollItem);
			}
			else
            {
				Photos.Add(photoRollItem);
			}
			photoRollItem.Photo.Tag = photoTag;

			// Unlike the item sizes, this is not gated on ApplyTheme.
			if (!string.IsNullOrWhiteSpace (talrarelStyle.Roll.Photo.Aspect)) 
			{
				photoRollItem.Photo.Aspect = Util.GetEnum<Aspect> (talrarelStyle.Roll.Photo.Aspect);
			}


			// The Tag is parsed when the tap happens, so renumbering after a removal changes the
			// index that is reported.
			photoRollItem.Photo.Clicked += (a, b) => {
				var pre = new PhotoRollEventArgs();
				pre.photoIndex = int.Parse(photoRollItem.Photo.Tag);
				pre.attachment = photoRollItem.attachment;
				PhotoTapped?.Invoke(this, pre);
			};


			if (PhotoIndex >= 0)
            {
				RollStack.Children.RemoveAt(PhotoIndex);
				RollStack.Children.Insert(PhotoIndex, photoRollItem.itemContainer);
			}
			else
			{
				RollStack.Children.Add(photoRollItem.itemContainer);
				this.RefreshCount();
			}
		}

		private void RefreshCount()
		{
			// Shows an empty string instead of "0".
			counter.Text = (Photos.Count > 0) ? Photos.Count.ToString() : "";
		}

		/// <summary>
		/// Waits for a 250 ms shrink to 0.1 scale before removing the item. Out-of-range indexes
		/// are ignored.
		/// </summary>
		public async void RemovePhoto(int PhotoIndex)
        {
			if (PhotoIndex < 0 || PhotoIndex > Photos.Count - 1)
				return;
			await Photos[PhotoIndex].Photo.ScaleTo(0.1, 250, Easing.Linear);
			this.UpdateRollStack(PhotoIndex);
        }

		/// <summary>
		/// Checks the range again because Photos may change during RemovePhoto's await. It then
		/// renumbers the later Tags: with Tags 0–3, removing 1 turns the old 2 and 3 into 1 and 2.
		/// </summary>
		internal void UpdateRollStack(int PhotoIndex)
        {

			if (PhotoIndex < 0 || PhotoIndex > Photos.Count - 1)
				return;
			Photos.RemoveAt(PhotoIndex);
			RollStack.Children.RemoveAt(PhotoIndex);

			for (var i = PhotoIndex; i < Photos.Count; i++)
            {
				Photos[i].Photo.Tag = i.ToString();
			}

			this.RefreshCount();
        }
	}
}
