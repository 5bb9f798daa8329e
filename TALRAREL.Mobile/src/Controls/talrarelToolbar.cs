using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Toolbar item clicked event arguments
    /// </summary>
    public class ToolbarItemClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the name of the link.
        /// </summary>
        /// <value>The name of the link.</value>
        public string LinkName { get; set; }
        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        /// <value>The page.</value>
        public TALRAREL.Mobile.Views.talrarelBaseContentPage Page { get; set; }
    }
    /// <summary>
    /// Toolbar Item
    /// </summary>
    public class talrarelToolbarItem
    {
        /// <summary>
        /// Gets or sets the name of the link.
        /// </summary>
        /// <value>The name of the link.</value>
        public string LinkName { get; set; }
        /// <summary>
        /// Gets or sets the link icon.
        /// </summary>
        /// <value>The link icon.</value>
        public IconSet LinkIcon { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is button.
        /// </summary>
        /// <value><c>true</c> if this instance is button; otherwise, <c>false</c>.</value>
        public bool IsButton { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelToolbarItem"/> class.
        /// </summary>
        public talrarelToolbarItem()
        {
        }

    }
    /// <summary>
    /// Toolbar for pages with links to other pages
    /// Can be added to the Top or Bottom of a Stack container
    /// Any Icon
    /// </summary>
    public class talrarelToolbar : talrarelStackLayout
    {
        /// <summary>
        /// The icon shape
        /// </summary>
        private Shapes iconshape;
        /// <summary>
        /// Occurs when [on toolbar link clicked].
        /// </summary>
        public event EventHandler<ToolbarItemClickedEventArgs> OnToolbarLinkClicked;
        /// <summary>
        /// The toolbar items property
        /// </summary>
        public static readonly BindableProperty ToolbarItemsProperty =
        BindableProperty.Create("ToolbarItems", typeof(List<talrarelToolbarItem>), typeof(talrarelToolbar), null, BindingMode.TwoWay, null, OnToolbarItemsChanged);
        /// <summary>
        /// Called when [toolbar items changed].
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnToolbarItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Reassigns the property so the setter rebuilds the children; a null list is skipped
            // because the setter enumerates it.
            talrarelToolbar editor = (talrarelToolbar)bindable;
            List<talrarelToolbarItem> _value = (List<talrarelToolbarItem>)newValue;
            if (newValue != null && editor != null)
            {
                editor.ToolbarItems = _value;
            }
        }
        /// <summary>
        /// Gets or sets the toolbar items.
        /// </summary>
        /// <value>The toolbar items.</value>
        public List<talrarelToolbarItem> ToolbarItems
        {
            get { return (List<talrarelToolbarItem>)GetValue(ToolbarItemsProperty); }
            // The setter clears every child and recreates one link per item: a plain button when
            // IsButton, otherwise an icon tile. A null list throws.
            set { SetValue(ToolbarItemsProperty, value); Children.Clear(); foreach (talrarelToolbarItem item in value) { if (item.IsButton) { AddLink(item.LinkName); } else { AddLink(item.LinkName, item.LinkIcon); } } }
        }
        /// <summary>
        /// The iconsize
        /// </summary>
        private double iconsize = 25;
        /// <summary>
        /// The iconbackgroundcolor
        /// </summary>
        private Color iconbackgroundcolor = Color.Gray;
        /// <summary>
        /// The iconcolor
        /// </summary>
        private Color iconcolor = Color.White;

        /// <summary>
        /// Initializes a new instance of the <see cref="talrarelToolbar" /> class.
        /// </summary>
        public talrarelToolbar()
        {
            // Theme values below are parsed from strings; a malformed number throws from the
            // constructor.
            Orientation = StackOrientation.Horizontal;
            if (talrarelConfigurations.ApplyTheme)
            {
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.Spacing)) Spacing = double.Parse(talrarelStyle.Toolbar.DefaultValues.Spacing);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.Padding)) Padding = Util.GetThickness(talrarelStyle.Toolbar.DefaultValues.Padding);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.BackgroundColor)) BackgroundColor = Theme.GetColor(talrarelStyle.Toolbar.DefaultValues.BackgroundColor);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.IconShape)) IconShape = Util.GetShape(talrarelStyle.Toolbar.DefaultValues.IconShape);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.IconBackgroundColor)) IconBackgroundColor = Theme.GetColor(talrarelStyle.Toolbar.DefaultValues.IconBackgroundColor);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.IconColor)) IconColor = Theme.GetColor(talrarelStyle.Toolbar.DefaultValues.IconColor);
                if (!string.IsNullOrWhiteSpace(talrarelStyle.Toolbar.DefaultValues.IconSize)) IconSize = double.Parse(talrarelStyle.Toolbar.DefaultValues.IconSize);
            }
        }
        /// <summary>
        /// Gets or sets the size of the icon.
        /// </summary>
        /// <value>The size of the icon.</value>
        public double IconSize
        {
            get { return iconsize; }
            set
            {
                iconsize = value;
                // Only icon tile children are updated; button links are skipped here and in the
                // other icon setters.
                foreach (View view in this.Children)
                {
                    if (view is talrarelIconTile tile) tile.IconSize = iconsize;
                }
                // The toolbar is at least as tall as one icon, for example 25 by default.
                this.MinimumHeightRequest = iconsize;
            }
        }
        /// <summary>
        /// Gets or sets the color of the icon background.
        /// </summary>
        /// <value>The color of the icon background.</value>
        public Color IconBackgroundColor
        {
            get { return iconbackgroundcolor; }
            set
            {
                iconbackgroundcolor = value;
                foreach (View view in this.Children)
                {
                    if (view is talrarelIconTile tile) tile.BackgroundColor = iconbackgroundcolor;
                }
            }
        }
        /// <summary>
        /// Gets or sets the color of the icon.
        /// </summary>
        /// <value>The color of the icon.</value>
        public Color IconColor
        {
            get { return iconcolor; }
            set
            {
                iconcolor = value;
                foreach (View view in this.Children)
                {
                    if (view is talrarelIconTile tile) tile.IconColor = iconcolor;
                }
            }
        }
        /// <summary>
        /// Gets or sets the icon shape.
        /// </summary>
        /// <value>The icon shape.</value>
        public Shapes IconShape
        {
            get { return iconshape; }
            set
            {
                iconshape = value;
                foreach (View view in this.Children)
                {
                    if (view is talrarelIconTile tile) tile.TileShape = iconshape;
                }
            }
        }
        /// <summary>
        /// Gets the link.
        /// </summary>
        /// <param name="linkName">Name of the link.</param>
        /// <param name="linkIcon">The link icon.</param>
        /// <returns>talrarelIconTile.</returns>
        private talrarelIconTile GetLink(string linkName, IconSet linkIcon, talrarelIconTile link = null)
        {
            // An existing tile can be passed in to restyle it instead of creating a new one.
            if (link == null)
            {
                link = new talrarelIconTile();
            }
            link.TileShape = IconShape;
            link.IconSize = IconSize;
            link.IconColor = IconColor;
            link.BackgroundColor = IconBackgroundColor;
            link.TileIcon = linkIcon;
            // Tag holds the link name that RemoveLink matches on.
            link.Tag = linkName;
            link.Text = linkName;
            if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(talrarelStyle.Text.SectionSubTitle.TextColor)) link.TextColor = Theme.GetColor(talrarelStyle.Text.SectionSubTitle.TextColor);
            if (talrarelConfigurations.ApplyTheme && !string.IsNullOrWhiteSpace(talrarelStyle.Text.SectionSubTitle.FontSize))
            {
                link.TextSize = double.Parse(talrarelStyle.Text.SectionSubTitle.FontSize);
            }
            return link;
        }
        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <typeparam name="PageType">The type of the page type.</typeparam>
        /// <param name="linkName">Name of the link.</param>
        /// <param name="linkIcon">The link icon.</param>
        public void AddLink<PageType>(string linkName, IconSet linkIcon)
        {
            talrarelIconTile link = GetLink(linkName, linkIcon);
            link.TileClicked += (o, e) =>
            {
                // The page is built on each click with its parameterless constructor, so PageType
                // needs one; a type that is not a talrarelBaseContentPage yields a null Page.
                Views.talrarelBaseContentPage pageToOpen = (ContentPage)Activator.CreateInstance(typeof(PageType)) as Views.talrarelBaseContentPage;
                if (OnToolbarLinkClicked != null)
                {
                    OnToolbarLinkClicked.Invoke(this, new ToolbarItemClickedEventArgs() { Page = pageToOpen, LinkName = linkName });
                }
            };
            Children.Add(link);
        }
        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <param name="iconTile">The icon tile.</param>
        /// <param name="useDefaultStyle">if set to <c>true</c> [use default style].</param>
        public void AddLink(talrarelIconTile iconTile, bool useDefaultStyle = false)
        {
            try
            {
                // With default style the given tile is restyled with the toolbar's icon settings
                // before being added.
                if (useDefaultStyle)
                    Children.Add(GetLink(iconTile.Text, iconTile.TileIcon, iconTile));
                else
                    Children.Add(iconTile);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <param name="linkName">Name of the link.</param>
        public void AddLink(string linkName)
        {
            try
            {
                talrarelButton link = new talrarelButton();
                link.Text = linkName;
                // The accessibility id is built from the link name, so two links with the same
                // name share one id.
                link.AccessibilityID = $"acc_id_btn_{linkName}";
                link.Clicked += (o, e) =>
                {
                    if (OnToolbarLinkClicked != null)
                    {
                        OnToolbarLinkClicked.Invoke(this, new ToolbarItemClickedEventArgs() { Page = null, LinkName = linkName });
                    }
                };
                Children.Add(link);
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Adds the link.
        /// </summary>
        /// <param name="linkName">Name of the link.</param>
        /// <param name="linkIcon">The link icon.</param>
        public void AddLink(string linkName, IconSet linkIcon, talrarelIconTile.TextPositions textPosition = talrarelIconTile.TextPositions.DoNotShow)
        {
            try
            {
                talrarelIconTile link = GetLink(linkName, linkIcon);
                link.AccessibilityID = $"acc_id_icontile_{linkName}";
                link.TextPosition = textPosition;
                link.TileClicked += (o, e) =>
                {
                    if (OnToolbarLinkClicked != null)
                    {
                        OnToolbarLinkClicked.Invoke(this, new ToolbarItemClickedEventArgs() { Page = null, LinkName = linkName });
                    }
                };
                Children.Add(link);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Adds the attachment link.
        /// </summary>
        /// <param name="ParentPage">The parent page.</param>
        /// <param name="objType">Type of the object.</param>
        /// <param name="objID">The object identifier.</param>
        public void AddAttachmentLink(TALRAREL.Mobile.Views.talrarelBaseContentPage ParentPage, TALRAREL.Mobile.Utils.AttachmentObjectType objType, long objID)
        {
            // Tagged "Attachments" so RemoveAttachmentLink can find it by name.
            talrarelIconTile link = GetLink("Attachments", IconSet.md_Attach_File);
            link.TextPosition = talrarelIconTile.TextPositions.DoNotShow;
            link.TileClicked += (o, e) =>
            {
                // ParentPage is captured when the link is added and used on every click.
                ParentPage.ShowAttachments(objType, objID);
            };
            Children.Add(link);
        }

        /// <summary>
        /// Adds the camera link.
        /// </summary>
        /// <param name="ParentPage">The parent page.</param>
        /// <param name="actionOK">The action ok.</param>
        /// <param name="actionCancel">The action cancel.</param>
        public void AddCameraLink(TALRAREL.Mobile.Views.talrarelBaseContentPage ParentPage, Action<CameraResult> actionOK, Action actionCancel)
        {
            talrarelIconTile link = GetLink("Camera", IconSet.md_Camera);
            link.TextPosition = talrarelIconTile.TextPositions.DoNotShow;
            link.TileClicked += (o, e) =>
            {
                ParentPage.ShowCamera(actionOK, actionCancel);
            };
            Children.Add(link);
        }
        /// <summary>
        /// Removes the link.
        /// </summary>
        /// <param name="linkName">Name of the link.</param>
        public void RemoveLink(string linkName)
        {
            // Only icon tile children are matched; button children are skipped. Matching ignores
            // case and removes only the first hit, and breaking right after removal avoids
            // changing the list while iterating it.
            foreach (View child in this.Children)
            {
                if (child is talrarelIconTile link && link.Tag.ToLower() == linkName.ToLower())
                {
                    this.Children.Remove(link);
                    break;
                }
            }
        }
        /// <summary>
        /// Removes the attachment link.
        /// </summary>
        public void RemoveAttachmentLink()
        {
            RemoveLink("Attachments");
        }
    }

}
