/*
 * Defines a WPF attached property that lets a FlowDocument be bound to a RichTextBox, whose
 * Document is a plain CLR property. The change callback copies each new value into the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IXLANO.Common
{
    public static class RichTextBoxHelper
    {
        /// <summary>
        /// The default value is null. The callback runs on every change to this property.
        /// </summary>
        public static readonly DependencyProperty FlowDocumentProperty =
        DependencyProperty.RegisterAttached("FlowDocument", typeof(FlowDocument), typeof(RichTextBoxHelper),
        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnFlowDocumentChanged)));


        public static FlowDocument GetFlowDocument(DependencyObject obj)
        {
            return (FlowDocument)obj.GetValue(FlowDocumentProperty);
        }

        public static void SetFlowDocument(DependencyObject obj, FlowDocument value)
        {
            obj.SetValue(FlowDocumentProperty, value);
        }

        private static void OnFlowDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // On any other element the value is stored, but it has no effect.
            var richTextBox = obj as RichTextBox;
            if (richTextBox != null)
            {
                // The box takes no null document: a null or non-FlowDocument value gives it a new
                // empty one.
                richTextBox.Document = e.NewValue as FlowDocument ?? new FlowDocument();
            }
        }

    }

}
