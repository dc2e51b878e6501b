// Stand-in for the maker's Quarovan.Standard.Attributes and Quarovan.Standard.Language: the display
// attributes the FlowSlide data library places, and the text lookup it calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Quarovan.Standard.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class LabelAttribute : Attribute
    {
        public LabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FormatAttribute : Attribute
    {
        public FormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public PropertyOrderAttribute(int group, int order)
        {
            Group = group;
            Order = order;
        }

        public int Group { get; private set; }
        public int Order { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class XmlNoKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class XmlOldNameAttribute : Attribute
    {
        public XmlOldNameAttribute(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TranslationAttribute : Attribute
    {
        public TranslationAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}

namespace Quarovan.Standard.IO.Xml
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlCategoryAttribute : Attribute
    {
        public XmlCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }
}

namespace Quarovan.Standard.Language
{
    /// <summary>
    /// Looks texts up in Translations.txt beside the assemblies (lines of key=text, # for a
    /// comment); a key without a text comes back as the key.
    /// </summary>
    public static class LocalizationManager
    {
        private const string FileName = "Translations.txt";
        private static Dictionary<string, string> texts;

        public static string GetTranslatedText(Type type, string key)
        {
            string text;
            return key != null && Texts.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Texts
        {
            get
            {
                if (texts == null)
                {
                    var loaded = new Dictionary<string, string>();
                    string folder = Path.GetDirectoryName(new Uri(typeof(LocalizationManager).Assembly.CodeBase).LocalPath);
                    string path = Path.Combine(folder, FileName);
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int separator = line.IndexOf('=');
                            if (separator > 0 && !line.StartsWith("#"))
                            {
                                loaded[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
                            }
                        }
                    }
                    texts = loaded;
                }
                return texts;
            }
        }
    }

    public static class TranslateHelper
    {
        public static string Translate(object owner, string key)
        {
            return LocalizationManager.GetTranslatedText(owner.GetType(), key);
        }
    }
}
