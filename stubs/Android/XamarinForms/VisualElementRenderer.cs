// Stand-in for the Xamarin.Forms Android platform: the base of every renderer. SetElement keeps the element,
// raises OnElementChanged and forwards the element's property changes to OnElementPropertyChanged, as the
// platform does, and is the element's effect control provider: the element's effects attach to it once
// the element is set, and detach when it is disposed; nothing is drawn.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        private EventHandler<VisualElementChangedEventArgs> elementChangedHandlers;
        private bool disposed;

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        public virtual ViewGroup ViewGroup => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add { elementChangedHandlers += value; }
            remove { elementChangedHandlers -= value; }
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (!(element is TElement))
                throw new ArgumentException("element is not of type " + typeof(TElement), nameof(element));
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            TElement oldElement = Element;
            Element = element;

            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChangedHandler;
            element.PropertyChanged += OnElementPropertyChangedHandler;

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));

            EffectUtilities.RegisterEffectControlProvider(this, oldElement, element);
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect)
        {
            effect.SetContainer(this);
        }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            return Platform.GetNativeSize(Element, widthConstraint, heightConstraint);
        }

        /// <summary>
        /// Empty in this stub, while the platform sets the Android view's LabelFor to the given id,
        /// or back to its earlier value when the id is null.
        /// </summary>
        public void SetLabelFor(int? id)
        {
        }

        /// <summary>
        /// Empty in this stub, while the platform updates the native view from the element's bounds
        /// and transforms here.
        /// </summary>
        public virtual void UpdateLayout()
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return base.OnInterceptTouchEvent(ev);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            var args = new VisualElementChangedEventArgs(e.OldElement, e.NewElement);
            elementChangedHandlers?.Invoke(this, args);
            ElementChanged?.Invoke(this, e);
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ElementPropertyChanged?.Invoke(this, e);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        /// <summary>
        /// Lets go of the element: it is no longer platform-enabled.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (disposing && Element != null)
            {
                EffectUtilities.UnregisterEffectControlProvider(this, Element);
                Element.PropertyChanged -= OnElementPropertyChangedHandler;
                if (Platform.GetRenderer(Element) == this)
                    Platform.SetRenderer(Element, null);
            }
            base.Dispose(disposing);
        }

        private void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
        }
    }
}
