// Stand-in for the Xamarin.Forms Android platform: what the activity shows. It hosts the application's main
// page and the modal pages (it is the application's navigation for modals, as the platform is), follows
// the navigation inside navigation, flyout and tabbed pages, gives each page that comes on screen and its
// elements their renderers (which makes them platform-enabled), tells FormsHost of views laid over a page's
// content, lays the top page out on the screen, and raises SendAppearing/SendDisappearing as pages come
// and go, as the platform does.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class PlatformNavigation : INavigation, IDisposable
    {
        private const double StatusBarHeight = 24;
        private const int MaxPasses = 50;

        private readonly Context context;
        private readonly Application application;
        private readonly List<Page> modals = new List<Page>();
        private readonly HashSet<Page> rendered = new HashSet<Page>();
        private readonly HashSet<Page> watched = new HashSet<Page>();
        private List<Page> shown = new List<Page>();
        private Page root;
        private bool attached;
        private bool updating;
        private bool updateAgain;
        private bool disposed;

        public PlatformNavigation(Context context, Application application)
        {
            this.context = context;
            this.application = application;
        }

        public Page Page => root;

        /// <summary>
        /// The page on top: the last modal page, else the main page.
        /// </summary>
        public Page TopPage => modals.Count > 0 ? modals[modals.Count - 1] : root;

        public IReadOnlyList<Page> ModalStack => modals.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        /// <summary>
        /// A new main page: the modal pages go with the old one.
        /// </summary>
        public void SetPage(Page newRoot)
        {
            if (root == newRoot)
                return;
            root = newRoot;
            modals.Clear();
            application.NavigationProxy.Inner = this;
            Update();
        }

        /// <summary>
        /// The activity's window is on screen (first resume): from now on pages appear.
        /// </summary>
        public void Attach()
        {
            if (attached)
                return;
            attached = true;
            Update();
        }

        /// <summary>
        /// Back on the top page; false when nothing handled it (the activity then closes).
        /// </summary>
        public bool SendBackButtonPressed()
        {
            Page top = TopPage;
            return top != null && top.SendBackButtonPressed();
        }

        #region INavigation

        public Task PushModalAsync(Page modal)
        {
            return PushModalAsync(modal, true);
        }

        public Task PushModalAsync(Page modal, bool animated)
        {
            modals.Add(modal);
            Update();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            return PopModalAsync(true);
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            Page modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            Update();
            return Task.FromResult(modal);
        }

        public Task PushAsync(Page page)
        {
            return PushAsync(page, true);
        }

        public Task PushAsync(Page page, bool animated)
        {
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        public Task<Page> PopAsync()
        {
            return PopAsync(true);
        }

        public Task<Page> PopAsync(bool animated)
        {
            throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
        }

        public Task PopToRootAsync()
        {
            return PopToRootAsync(true);
        }

        public Task PopToRootAsync(bool animated)
        {
            throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
        }

        public void InsertPageBefore(Page page, Page before)
        {
            throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
        }

        public void RemovePage(Page page)
        {
            throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
        }

        #endregion

        /// <summary>
        /// Brings the screen in line with the pages: disappearing for the pages gone from it, renderers
        /// and layout for the ones on it, appearing for the new ones once the window is attached.
        /// Navigation done by appearing handlers is taken in another pass.
        /// </summary>
        private void Update()
        {
            if (disposed)
                return;
            if (updating)
            {
                updateAgain = true;
                return;
            }

            updating = true;
            try
            {
                int passes = 0;
                do
                {
                    updateAgain = false;
                    Page top = TopPage;
                    var visible = new List<Page>();
                    if (top != null)
                        CollectVisible(top, visible);

                    foreach (Page page in visible)
                        Watch(page);

                    foreach (Page page in shown)
                    {
                        if (!visible.Contains(page))
                            page.SendDisappearing();
                    }

                    foreach (Page page in visible)
                        EnsureRenderers(page);

                    if (top != null)
                        LayOut(top, visible);

                    if (!attached)
                    {
                        ReleaseGonePages();
                        continue;
                    }

                    List<Page> appearing = visible.Where(p => !shown.Contains(p)).ToList();
                    shown = visible;
                    foreach (Page page in appearing)
                    {
                        if (shown.Contains(page))
                            page.SendAppearing();
                    }

                    ReleaseGonePages();
                }
                while (updateAgain && ++passes < MaxPasses);
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// The page and the pages it shows, parents first. A flyout page shows its flyout (the drawer
        /// is attached even when closed) and its detail.
        /// </summary>
        private static void CollectVisible(Page page, List<Page> visible)
        {
            if (visible.Contains(page))
                return;
            visible.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    if (navigation.CurrentPage != null)
                        CollectVisible(navigation.CurrentPage, visible);
                    break;
                case FlyoutPage flyout:
                    if (flyout.Flyout != null)
                        CollectVisible(flyout.Flyout, visible);
                    if (flyout.Detail != null)
                        CollectVisible(flyout.Detail, visible);
                    break;
                case IPageContainer<Page> container:
                    if (container.CurrentPage != null)
                        CollectVisible(container.CurrentPage, visible);
                    break;
            }
        }

        /// <summary>
        /// Every page still in the application: the main page and the modal pages, with the pages
        /// their navigation holds.
        /// </summary>
        private HashSet<Page> CollectAlive()
        {
            var alive = new HashSet<Page>();
            var pending = new Stack<Page>();
            if (root != null)
                pending.Push(root);
            foreach (Page modal in modals)
                pending.Push(modal);
            while (pending.Count > 0)
            {
                Page page = pending.Pop();
                if (page == null || !alive.Add(page))
                    continue;
                switch (page)
                {
                    case NavigationPage navigation:
                        foreach (Page child in navigation.Pages)
                            pending.Push(child);
                        break;
                    case FlyoutPage flyout:
                        pending.Push(flyout.Flyout);
                        pending.Push(flyout.Detail);
                        break;
                    case MultiPage<Page> multi:
                        foreach (Page child in multi.Children)
                            pending.Push(child);
                        break;
                    case CarouselPage carousel:
                        foreach (Page child in carousel.Children)
                            pending.Push(child);
                        break;
                }
            }
            return alive;
        }

        private void Watch(Page page)
        {
            if (!(page is NavigationPage || page is FlyoutPage || page is IPageContainer<Page>))
                return;
            if (watched.Add(page))
            {
                page.PropertyChanged += OnContainerPropertyChanged;
                if (page is NavigationPage navigation)
                    ((INavigationPageController)navigation).PopRequested += OnPopRequested;
            }
        }

        /// <summary>
        /// As the platform's navigation renderer does, a pop ends after its transition, on a later turn
        /// of the main thread; navigation asked for meanwhile waits for it.
        /// </summary>
        private void OnPopRequested(object sender, NavigationRequestedEventArgs e)
        {
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() => done.SetResult(true));
            e.Task = done.Task;
        }

        private void OnContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout" || e.PropertyName == "Master")
                Update();
        }

        #region Renderers

        private void EnsureRenderers(Page page)
        {
            if (rendered.Add(page))
            {
                page.DescendantAdded += OnDescendantAdded;
                page.DescendantRemoved += OnDescendantRemoved;
            }
            EnsureRenderer(page);
            foreach (VisualElement element in ElementsOf(page))
                EnsureRenderer(element);
        }

        private void EnsureRenderer(VisualElement element)
        {
            if (Platform.GetRenderer(element) != null)
                return;
            IVisualElementRenderer renderer = Platform.CreateRendererWithContext(element, context);
            Platform.SetRenderer(element, renderer);
        }

        /// <summary>
        /// The visual elements under the page, not going into other pages.
        /// </summary>
        private static IEnumerable<VisualElement> ElementsOf(Element parent)
        {
            foreach (Element child in ((IElementController)parent).LogicalChildren)
            {
                if (child is Page)
                    continue;
                if (child is VisualElement visual)
                    yield return visual;
                foreach (VisualElement descendant in ElementsOf(child))
                    yield return descendant;
            }
        }

        private static Page PageOf(Element element)
        {
            Element current = element?.Parent;
            while (current != null && !(current is Page))
                current = current.Parent;
            return current as Page;
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (!(e.Element is VisualElement element) || element is Page || sender != PageOf(element))
                return;
            if (!rendered.Contains((Page)sender))
                return;
            EnsureRenderer(element);
            if (sender is ContentPage page && page.Content is Grid layers && element.Parent == layers && layers.Children.IndexOf((View)element) > 0)
                FormsHost.OnLayerShown((View)element);
        }

        private void OnDescendantRemoved(object sender, ElementEventArgs e)
        {
            if (!(e.Element is VisualElement element) || element is Page)
                return;
            if (PageOf(element) != null)
                return;
            Platform.GetRenderer(element)?.Dispose();
        }

        private void ReleaseGonePages()
        {
            HashSet<Page> alive = CollectAlive();
            foreach (Page page in rendered.Where(p => !alive.Contains(p)).ToList())
                Release(page);
        }

        private void Release(Page page)
        {
            rendered.Remove(page);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantRemoved -= OnDescendantRemoved;
            if (watched.Remove(page))
            {
                page.PropertyChanged -= OnContainerPropertyChanged;
                if (page is NavigationPage navigation)
                    ((INavigationPageController)navigation).PopRequested -= OnPopRequested;
            }
            foreach (VisualElement element in ElementsOf(page).ToList())
                Platform.GetRenderer(element)?.Dispose();
            Platform.GetRenderer(page)?.Dispose();
        }

        #endregion

        /// <summary>
        /// The top page fills the screen below the status bar; pages inside others get their place
        /// from their parent's layout.
        /// </summary>
        private static void LayOut(Page top, List<Page> visible)
        {
            var bounds = new Rectangle(0, 0, Platform.ScreenWidth, Platform.ScreenHeight - StatusBarHeight);
            if (top.Bounds != bounds)
                top.Layout(bounds);
            foreach (Page page in visible)
            {
                if (page is NavigationPage || page is FlyoutPage || page is IPageContainer<Page>)
                    page.ForceLayout();
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            foreach (Page page in shown.AsEnumerable().Reverse())
                page.SendDisappearing();
            shown.Clear();
            foreach (Page page in rendered.ToList())
                Release(page);
            disposed = true;
            if (application.NavigationProxy.Inner == this)
                application.NavigationProxy.Inner = null;
        }
    }
}
