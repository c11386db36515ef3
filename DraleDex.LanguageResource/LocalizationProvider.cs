/*
 * Provides WPF attached properties that fill control text from embedded resource sets chosen by a
 * language enum, and relabel every tracked control when the language changes. Setting ContentId or
 * TitleId in XAML fires a change callback. The callback looks the key up through a fresh
 * CultureResource, writes the text into the property that fits the control type, and records the
 * object in a weakly keyed table. UpdateAllObjects first stores the new language in AppLanguages,
 * because each CultureResource reads it when built, then walks both tables and rewrites their
 * text. Code can also fetch strings directly, getting the key itself back when no text is found.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DraleDex.LanguageResource
{
    public static class LocalizationProvider
    {
        /// <summary>
        /// pt is an alias with the same underlying value as pt_BR, so both reach the pt-BR
        /// resources in CultureResource.
        /// </summary>
        public enum CultureLanguagesName { de, fr, es, en, nl, pt_BR, pt = pt_BR }
        /// <summary>
        /// Set once at type load from the UI culture, e.g. fr-CA maps to fr; after that only
        /// UpdateAllObjects or a direct assignment changes it.
        /// </summary>
        public static CultureLanguagesName AppLanguages { get; set; } = LanguageCodeToCultureLanguagesName(CultureInfo.CurrentUICulture.Name);

        // Weakly held, so a closed window and its controls can still be collected.
        private static readonly ConditionalWeakTable<DependencyObject, object> ContentObjects;
        /// <summary>
        /// Keys are objects whose TitleId lookup returned text; the values are unused, so the table
        /// works as a weak set.
        /// </summary>
        private static readonly ConditionalWeakTable<DependencyObject, object> TitleObjects;

        public static DependencyProperty ContentIdProperty;
        public static DependencyProperty TitleIdProperty;
        public static DependencyProperty ValueProperty;

        /// <summary>
        /// Registers the three attached properties; ContentId and TitleId carry change callbacks,
        /// so assigning a key in XAML applies the translated text at once.
        /// </summary>
        static LocalizationProvider()
        {
            ContentIdProperty = DependencyProperty.RegisterAttached("ContentId", typeof(string), typeof(LocalizationProvider), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnContentIDChanged));
            TitleIdProperty = DependencyProperty.RegisterAttached("TitleId", typeof(string), typeof(LocalizationProvider), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnTitleIDChanged));
            ValueProperty = DependencyProperty.RegisterAttached(
                "Value",
                typeof(object),
                typeof(LocalizationProvider),
                new FrameworkPropertyMetadata(null, OnValueChanged));
            ContentObjects = new();
            TitleObjects = new();
        }

        /// <summary>
        /// Matches by prefix, so de-AT gives de and nl-BE gives nl, but Portuguese needs exactly
        /// pt-BR; pt-PT, plain pt and any unlisted language fall back to en. code must not be null,
        /// since StartsWith is called on it.
        /// </summary>
        internal static CultureLanguagesName LanguageCodeToCultureLanguagesName(string code)
        {
            if (code.StartsWith("de"))
                return CultureLanguagesName.de;
            if (code.StartsWith("es"))
                return CultureLanguagesName.es;
            if (code.StartsWith("fr"))
                return CultureLanguagesName.fr;
            if (code.StartsWith("nl"))
                return CultureLanguagesName.nl;
            if (code.Equals("pt-BR"))
                return CultureLanguagesName.pt_BR;
            return CultureLanguagesName.en;
        }

        /// <summary>
        /// Pairs a ResourceManager for one embedded resource base name with the culture passed on
        /// each lookup.
        /// </summary>
        internal class CultureResource
        {
            public CultureResource(string inputCultureName = "")
            {
                // An empty name means the current AppLanguages, so instances built after
                // AppLanguages changes pick up the new language.
                var languages = string.IsNullOrEmpty(inputCultureName) ? AppLanguages : LanguageCodeToCultureLanguagesName(inputCultureName);
                string rootResourceName;
                string rootCultureName;

                switch (languages)
                {
                    case CultureLanguagesName.de:
                        rootResourceName = "DraleDex.LanguageResource.Resources.de";
                        rootCultureName = "de";
                        break;
                    case CultureLanguagesName.fr:
                        rootResourceName = "DraleDex.LanguageResource.Resources.fr";
                        rootCultureName = "fr";
                        break;
                    case CultureLanguagesName.es:
                        rootResourceName = "DraleDex.LanguageResource.Resources.es";
                        rootCultureName = "es";
                        break;
                    case CultureLanguagesName.nl:
                        rootResourceName = "DraleDex.LanguageResource.Resources.nl";
                        rootCultureName = "nl";
                        break;
                    case CultureLanguagesName.pt_BR:
                        rootResourceName = "DraleDex.LanguageResource.Resources.pt-BR";
                        rootCultureName = "pt-BR";
                        break;
                    default: // en
                        rootResourceName = "DraleDex.LanguageResource.Resources.en";
                        rootCultureName = "en";
                        break;
                }

                // The base name must match an embedded resource in this assembly; a mismatch only
                // shows up when GetString is called.
                Res = new ResourceManager(rootResourceName, typeof(LocalizationProvider).Assembly);
                Cul = CultureInfo.CreateSpecificCulture(rootCultureName);
            }

            public ResourceManager Res { get; }

            public CultureInfo Cul { get; }
        }


        /// <summary>
        /// With no resource given, the current language is used; a key with no text comes back
        /// unchanged, e.g. a missing key Save returns Save.
        /// </summary>
        static string _getLocalizedString(string key, CultureResource resource = null)
        {
            return (resource ?? new CultureResource("")).Res.GetString(key, (resource ?? new CultureResource("")).Cul) ?? key;
        }
        public static string GetLocalizedString(string key)
        {
            return _getLocalizedString(key);
        }

        /// <summary>
        /// lang is any culture name, mapped through LanguageCodeToCultureLanguagesName; an empty
        /// string uses AppLanguages instead.
        /// </summary>
        public static string GetLocalizedString(string key, string lang)
        {
            return _getLocalizedString(key, new CultureResource(lang));
        }

        /// <summary>
        /// Each key gets its own lookup and CultureResource; a repeated key just overwrites its
        /// entry with the same text.
        /// </summary>
        public static Dictionary<string, string> GetLocalizedStrings(List<string> keys)
        {
            Dictionary<string, string> result = [];
            foreach (var key in keys)
                result[key] = _getLocalizedString(key);
            return result;
        }

        /// <summary>
        /// AppLanguages is set first because every CultureResource built below reads it.
        /// </summary>
        public static void UpdateAllObjects(CultureLanguagesName appLanguages)
        {
            AppLanguages = appLanguages;
            CultureResource culture = null;
            var id = string.Empty;
            var str = string.Empty;

            foreach (var (obj, _) in ContentObjects)
            {
                if (obj == null)
                    throw new System.InvalidCastException("Type '" + obj.GetType().FullName + "' does not derive from type 'ContentControl'.");

                // A null or unknown id, or a failing resource lookup, leaves str null, so the
                // object keeps its old text.
                str = null;
                try
                {
                    id = (string)obj.GetValue(ContentIdProperty);
                    culture = new CultureResource();
                    str = culture.Res.GetString(id, culture.Cul);
                }
                catch (System.Exception)
                {
                }
                if (str == null)
                    continue;

                // Types are matched exactly, so a subclass of GroupBox falls through to
                // ContentProperty, while Window is tested with is so derived window classes still
                // get Title.
                if (obj.GetType() == typeof(GroupBox) || obj.GetType() == typeof(TreeViewItem))
                    obj.SetValue(HeaderedContentControl.HeaderProperty, str);
                else if (obj.GetType() == typeof(GridViewColumn))
                    obj.SetValue(GridViewColumn.HeaderProperty, str);
                else if (obj.GetType() == typeof(DataGridTextColumn))
                    obj.SetValue(DataGridColumn.HeaderProperty, str);
                else if (obj.GetType() == typeof(DataGridTemplateColumn))
                    obj.SetValue(DataGridColumn.HeaderProperty, str);
                else if (obj.GetType() == typeof(MenuItem))
                    obj.SetValue(HeaderedItemsControl.HeaderProperty, str);
                else if (obj is Window)
                    obj.SetValue(Window.TitleProperty, str);
                else if (obj.GetType() == typeof(TextBlock))
                    obj.SetValue(TextBlock.TextProperty, str);
                else
                    obj.SetValue(ContentControl.ContentProperty, str);
            }
            // Title objects reuse the last CultureResource from the content loop when there is
            // one; it was built for the same language.
            foreach (var (obj, _) in TitleObjects)
            {
                if (obj == null)
                    throw new System.InvalidCastException(string.Format("Type '{0}' does not derive from type 'ContentControl'.", obj.GetType().FullName));

                try
                {
                    id = (string)obj.GetValue(TitleIdProperty);
                }
                catch (System.Exception)
                {
                } if (id == null)
                    continue;

                culture ??= new CultureResource();
                str = culture.Res.GetString(id, culture.Cul);
                if (str != null)
                    obj.SetValue(Window.TitleProperty, str);
            }
        }

        public static string GetContentId(DependencyObject obj)
        {
            return (string)obj.GetValue(ContentIdProperty);
        }

        public static void SetContentId(DependencyObject obj, string value)
        {
            obj.SetValue(ContentIdProperty, value);
        }

        public static string GetTitleId(DependencyObject obj)
        {
            return (string)obj.GetValue(TitleIdProperty);
        }

        public static void SetTitleId(DependencyObject obj, string value)
        {
            obj.SetValue(TitleIdProperty, value);
        }

        /// <summary>
        /// Runs whenever ContentId changes; the object is tracked only if the lookup returns text,
        /// so a key that has no text at that moment is never refreshed by later language changes.
        /// </summary>
        private static void OnContentIDChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            string id = (string)e.NewValue;

            if (obj == null)
                throw new System.ArgumentNullException("obj");

            string str = null;
            try
            {
                CultureResource culture = new();
                str = culture.Res.GetString(id, culture.Cul);
            }
            catch (System.Exception)
            {
            }
            if (str == null)
                return;

            // Same type dispatch as in UpdateAllObjects; both must be kept in step when a control
            // type is added.
            if (obj.GetType() == typeof(GroupBox) || obj.GetType() == typeof(TreeViewItem))
                obj.SetValue(HeaderedContentControl.HeaderProperty, str);
            else if (obj.GetType() == typeof(GridViewColumn))
                obj.SetValue(GridViewColumn.HeaderProperty, str);
            else if (obj.GetType() == typeof(DataGridTextColumn))
                obj.SetValue(DataGridColumn.HeaderProperty, str);
            else if (obj.GetType() == typeof(DataGridTemplateColumn))
                obj.SetValue(DataGridColumn.HeaderProperty, str);
            else if (obj.GetType() == typeof(MenuItem))
                obj.SetValue(HeaderedItemsControl.HeaderProperty, str);
            else if (obj is Window)
                obj.SetValue(Window.TitleProperty, str);
            else if (obj.GetType() == typeof(TextBlock))
                obj.SetValue(TextBlock.TextProperty, str);
            else
                obj.SetValue(ContentControl.ContentProperty, str);

            // AddOrUpdate keeps a single entry per object, however often its key changes.
            ContentObjects.AddOrUpdate(obj, null);
        }

        /// <summary>
        /// Always writes Window.TitleProperty whatever the object type, and tracks the object only
        /// after a lookup returns text; a null key throws inside the try and leaves the title as it
        /// was.
        /// </summary>
        private static void OnTitleIDChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj == null)
                throw new System.ArgumentNullException("obj");

            string str = null;
            try
            {
                CultureResource culture = new();
                str = culture.Res.GetString((string)e.NewValue, culture.Cul);
            }
            catch (System.Exception)
            {
            }
            if (str == null)
                return;

            obj.SetValue(Window.TitleProperty, str);
            TitleObjects.AddOrUpdate(obj, null);
        }

        public static object GetValue(DependencyObject d)
        {
            return d.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject d, object value)
        {
            d.SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Copies the attached value into the DataTrigger's plain Value property, which can't take
        /// a binding itself, so binding the attached Value lets a trigger compare against a
        /// changing value; on any other object nothing happens.
        /// </summary>
        public static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is System.Windows.DataTrigger dataTrigger)
            {
                dataTrigger.Value = args.NewValue;
            }
        }
    }
}
