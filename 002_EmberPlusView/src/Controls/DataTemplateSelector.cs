/*
 * A content control that loads a resource dictionary from the Controls folder of the assembly
 * holding ArgumentTemplateSelector. Each time its content changes, it asks the subclass for a
 * template and applies the result as ContentTemplate.
 */
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EmberPlusView.Controls
{
    public abstract class DataTemplateSelector : ContentControl
    {
        private readonly ResourceDictionary _dictionary;

        private static string s_path;

        public ResourceDictionary Dictionary { get; }

        public DataTemplateSelector(string resourceDictionaryFilename)
        {
            Contract.ArgumentNotNull(resourceDictionaryFilename, nameof(resourceDictionaryFilename));

            var uri = FilenameToUri(resourceDictionaryFilename);
            Dictionary = (ResourceDictionary)Application.LoadComponent(uri);
        }

        public abstract DataTemplate SelectTemplate(object content);

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // The base call runs first, so WPF's own content handling is done before the template
            // is swapped. The lambda is the only place ContentTemplate is assigned.
            SelectTemplate(newContent).Try<DataTemplate, DataTemplate>(template => ContentTemplate = template, null);
        }

        private static Uri FilenameToUri(string filename)
        {
            // For an assembly named Foo and the file Templates.xaml, this gives the relative pack
            // URI /Foo;component/Controls/Templates.xaml.
            return new Uri(string.Format("/{0};component/Controls/{1}", Path, filename), UriKind.Relative);
        }

        private static string Path
        {
            get
            {
                if (s_path == null)
                {
                    // Assembly.ToString returns the display name, such as "Foo, Version=...,
                    // Culture=..., PublicKeyToken=...". The text before the first comma is the
                    // simple name; it is worked out once and then kept in s_path.
                    s_path = typeof(ArgumentTemplateSelector).Assembly.ToString().Split(',')[0];
                }

                return s_path;
            }
        }
    }
}
