/*
 * Watches a WinForms HtmlElement by polling it every 100 ms and reacting when its OuterHtml
 * differs from the last saved snapshot. The first constructor wraps an INPUT element and tracks
 * its value attribute, optionally blanking it after each read. The second wraps any element in a
 * chosen mode and tracks InnerHtml and the child count. On each detected change the timer tick
 * shifts the current values into the Old properties, reads fresh ones, saves a new snapshot and
 * raises CustomChange or OuterHtmlChange; Dispose stops the polling and releases every reference.
 */
using System;
using System.Windows.Forms;
using TracerX;
using Logger = TracerX.Logger;

namespace TorneLin
{
    public class HtmlElementWrapper
    {
        /// <summary>
        /// When true, the value attribute is emptied after every read, so each new value typed into
        /// the input counts as a fresh change. It is set only by the input constructor and stays
        /// false otherwise.
        /// </summary>
        private readonly bool _clearValueAfterChange;
        /// <summary>
        /// A WinForms timer, so Tick runs on the UI thread that owns the HtmlElement. It is null
        /// after Dispose.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// OuterHtml as of the last handled change; each tick compares against it to decide whether
        /// anything changed.
        /// </summary>
        private string _outerHtml;

        /// <summary>
        /// Raised in DivElement mode after CustomValue and ElementCount have been refreshed.
        /// </summary>
        public event EventHandler CustomChange;
        /// <summary>
        /// Raised in InputElement mode after ElementValue has been refreshed.
        /// </summary>
        public event EventHandler OuterHtmlChange;

        /// <summary>
        /// Accepts only an element whose tag is INPUT in any letter case; any other element throws
        /// before a timer is created.
        /// </summary>
        public HtmlElementWrapper(HtmlElement htmlElementInput, bool clearValueAfterChange)
        {
            if (string.Equals(htmlElementInput.TagName, "input", StringComparison.OrdinalIgnoreCase))
            {
                ElementMode = ElementModes.InputElement;
                Element = htmlElementInput;
                _clearValueAfterChange = clearValueAfterChange;

                // Old and current value start out equal, so the first reported change carries the
                // starting value in OldElementValue.
                OldElementValue = Element.GetAttribute("value");
                ElementValue = OldElementValue;

                if (_clearValueAfterChange)
                {
                    // Blank out the value after grabbing it
                    Element.SetAttribute("value", string.Empty);
                }

                // The snapshot is taken after blanking, so the blanking itself does not show up as
                // a change on the next tick.
                _outerHtml = Element.OuterHtml;

                // Start a timer to check the HtmlElement value
                _timer = new Timer { Interval = 100 };
                _timer.Tick += timer_Tick;
                _timer.Start();
            }
            else
            {
                throw new Exception("HtmlElement is not an INPUT element.");
            }
        }

        /// <summary>
        /// No tag check is made and clearing stays off. _outerHtml is not captured here, so it
        /// starts null and the first tick treats the element as changed unless OuterHtml is also
        /// null.
        /// </summary>
        public HtmlElementWrapper(HtmlElement htmlElement, ElementModes elementMode)
        {
            ElementMode = elementMode;
            Element = htmlElement;

            OldCustomValue = htmlElement.InnerHtml;
            CustomValue = OldCustomValue;

            _timer = new Timer { Interval = 100 };
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        public HtmlElement Element { get; set; }
        /// <summary>
        /// Number of child elements, updated only in DivElement mode; it starts at 0.
        /// </summary>
        public int ElementCount { get; set; } = 0;
        public int OldElementCount { get; set; } = 0;

        public ElementModes ElementMode { get; set; }
        public string ElementValue { get; private set;  }
        public string OldElementValue { get; private set; }
        public string CustomValue { get; private set; }
        public string OldCustomValue { get; private set; }
        
        // TracerX Variables
        // ReSharper disable once InconsistentNaming
        private static readonly Logger Log = Logger.GetLogger("TorneLin.HtmlElementWrapper");

        /// <summary>
        /// Stops the timer first, then detaches the handler and disposes it, so no tick runs
        /// against the nulled fields. The null check makes a second call do nothing, and errors are
        /// logged rather than thrown.
        /// </summary>
        public void Dispose()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer.Tick -= timer_Tick;
                        _timer.Dispose();
                        _timer = null;

                        Element = null;
                        _outerHtml = null;
                        OldElementValue = null;
                        ElementValue = null;
                        OldCustomValue = null;
                        CustomValue = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        protected virtual void OnCustomChange(EventArgs e)
        {
            CustomChange?.Invoke(this, e);
        }

        protected virtual void OnOuterHtmlChange(EventArgs e)
        {
            OuterHtmlChange?.Invoke(this, e);
        }

        /// <summary>
        /// Any exception, including one from a null Element, is logged and swallowed, so the timer
        /// keeps ticking.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_outerHtml != Element.OuterHtml)
                {
                    switch (ElementMode)
                    {
                        // Nothing is updated here, not even the snapshot, so later ticks keep
                        // seeing a difference without any effect.
                        case ElementModes.Unknown:
                            break;

                        case ElementModes.DivElement:

                            OldCustomValue = CustomValue;
                            CustomValue = Element.InnerHtml;

                            OldElementCount = ElementCount;
                            ElementCount = Element.Children.Count;

                            // Refreshing the snapshot after reading means the next tick fires only
                            // on a further change.
                            _outerHtml = Element.OuterHtml;

                            EventArgs divArgs = new EventArgs();
                            OnCustomChange(divArgs);
                            break;

                        case ElementModes.InputElement:

                            OldElementValue = ElementValue;
                            // Example with clearing on: the user types "abc". This tick stores
                            // "abc", blanks the attribute and snapshots the blank element. If
                            // "abc" is typed again, it is seen as a new change with
                            // OldElementValue "abc".
                            ElementValue = Element.GetAttribute("value");

                            if (_clearValueAfterChange)
                            {
                                // Blank out the value after grabbing it
                                Element.SetAttribute("value", string.Empty);
                            }

                            _outerHtml = Element.OuterHtml;

                            EventArgs eArgs = new EventArgs();
                            OnOuterHtmlChange(eArgs);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// InputElement is chosen by the first constructor; the other modes come only from the
        /// second constructor or the ElementMode setter.
        /// </summary>
        public enum ElementModes
        {
            DivElement,
            InputElement,
            Unknown
        }
    }
}
