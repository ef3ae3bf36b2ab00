using System.CodeDom.Compiler;

namespace GrapeCity.Documents.Html.Localization
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal static class Strings
    {
        private static System.Resources.ResourceManager _resourceMan;

        private static System.Globalization.CultureInfo _resourceCulture;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new NameResourceManager();
                    _resourceMan = temp;
                }
                return _resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resourceCulture;
            }
            set
            {
                _resourceCulture = value;
            }
        }

        // The project has no resource file for these strings: each hidden string reads as its own name.
        private sealed class NameResourceManager : System.Resources.ResourceManager
        {
            public override string GetString(string name, System.Globalization.CultureInfo culture)
            {
                return name;
            }
        }

        internal static string h
        {
            get
            {
                return ResourceManager.GetString("h", _resourceCulture);
            }
        }

        internal static string ChromiumPathNotSpecified
        {
            get
            {
                return "The path to the Chromium executable is not specified.";
            }
        }

        internal static string ChromiumNotFound
        {
            get
            {
                return "The Chromium executable was not found: {0}";
            }
        }

        internal static string UnknownPlatform
        {
            get
            {
                return "The platform is not supported.";
            }
        }

        internal static string ChangePermissionFailed
        {
            get
            {
                return "Could not make the downloaded Chromium executable runnable.";
            }
        }

        internal static string Str01
        {
            get
            {
                return ResourceManager.GetString("Str01", _resourceCulture);
            }
        }

        internal static string Str02
        {
            get
            {
                return ResourceManager.GetString("Str02", _resourceCulture);
            }
        }

        internal static string Str03
        {
            get
            {
                return ResourceManager.GetString("Str03", _resourceCulture);
            }
        }

        internal static string Str04
        {
            get
            {
                return ResourceManager.GetString("Str04", _resourceCulture);
            }
        }

        internal static string Str05
        {
            get
            {
                return ResourceManager.GetString("Str05", _resourceCulture);
            }
        }

        internal static string Str06
        {
            get
            {
                return ResourceManager.GetString("Str06", _resourceCulture);
            }
        }

        internal static string Str07
        {
            get
            {
                return ResourceManager.GetString("Str07", _resourceCulture);
            }
        }

        internal static string Str08
        {
            get
            {
                return ResourceManager.GetString("Str08", _resourceCulture);
            }
        }

        internal static string Str11
        {
            get
            {
                return ResourceManager.GetString("Str11", _resourceCulture);
            }
        }

        internal static string Str12
        {
            get
            {
                return ResourceManager.GetString("Str12", _resourceCulture);
            }
        }

        internal static string Str13
        {
            get
            {
                return ResourceManager.GetString("Str13", _resourceCulture);
            }
        }

        internal static string Str14
        {
            get
            {
                return ResourceManager.GetString("Str14", _resourceCulture);
            }
        }

        internal static string Str15
        {
            get
            {
                return ResourceManager.GetString("Str15", _resourceCulture);
            }
        }

        internal static string Str16
        {
            get
            {
                return ResourceManager.GetString("Str16", _resourceCulture);
            }
        }

        internal static string Str17
        {
            get
            {
                return ResourceManager.GetString("Str17", _resourceCulture);
            }
        }

        internal static string Str18
        {
            get
            {
                return ResourceManager.GetString("Str18", _resourceCulture);
            }
        }

        internal static string Str19
        {
            get
            {
                return ResourceManager.GetString("Str19", _resourceCulture);
            }
        }

        internal static string Str20
        {
            get
            {
                return ResourceManager.GetString("Str20", _resourceCulture);
            }
        }

        internal static string Str21
        {
            get
            {
                return ResourceManager.GetString("Str21", _resourceCulture);
            }
        }

        internal static string Str22
        {
            get
            {
                return ResourceManager.GetString("Str22", _resourceCulture);
            }
        }

        internal static string Str23
        {
            get
            {
                return ResourceManager.GetString("Str23", _resourceCulture);
            }
        }

        internal static string Str24
        {
            get
            {
                return ResourceManager.GetString("Str24", _resourceCulture);
            }
        }

        internal static string Str25
        {
            get
            {
                return ResourceManager.GetString("Str25", _resourceCulture);
            }
        }

        internal static string Str26
        {
            get
            {
                return ResourceManager.GetString("Str26", _resourceCulture);
            }
        }

        internal static string Str27
        {
            get
            {
                return ResourceManager.GetString("Str27", _resourceCulture);
            }
        }

        internal static string Str28
        {
            get
            {
                return ResourceManager.GetString("Str28", _resourceCulture);
            }
        }

        internal static string Str29
        {
            get
            {
                return ResourceManager.GetString("Str29", _resourceCulture);
            }
        }

        internal static string Str30
        {
            get
            {
                return ResourceManager.GetString("Str30", _resourceCulture);
            }
        }

        internal static string Str31
        {
            get
            {
                return ResourceManager.GetString("Str31", _resourceCulture);
            }
        }

        internal static string Str32
        {
            get
            {
                return ResourceManager.GetString("Str32", _resourceCulture);
            }
        }

        internal static string Str33
        {
            get
            {
                return ResourceManager.GetString("Str33", _resourceCulture);
            }
        }

        internal static string Str34
        {
            get
            {
                return ResourceManager.GetString("Str34", _resourceCulture);
            }
        }

        internal static string Str35
        {
            get
            {
                return ResourceManager.GetString("Str35", _resourceCulture);
            }
        }

        internal static string Str36
        {
            get
            {
                return ResourceManager.GetString("Str36", _resourceCulture);
            }
        }

        internal static string Str37
        {
            get
            {
                return ResourceManager.GetString("Str37", _resourceCulture);
            }
        }

        internal static string Str38
        {
            get
            {
                return ResourceManager.GetString("Str38", _resourceCulture);
            }
        }

        internal static string Str39
        {
            get
            {
                return ResourceManager.GetString("Str39", _resourceCulture);
            }
        }

        internal static string Str40
        {
            get
            {
                return ResourceManager.GetString("Str40", _resourceCulture);
            }
        }

        internal static string Str41
        {
            get
            {
                return ResourceManager.GetString("Str41", _resourceCulture);
            }
        }

        internal static string Str42
        {
            get
            {
                return ResourceManager.GetString("Str42", _resourceCulture);
            }
        }

        internal static string Str43
        {
            get
            {
                return ResourceManager.GetString("Str43", _resourceCulture);
            }
        }

        internal static string Str44
        {
            get
            {
                return ResourceManager.GetString("Str44", _resourceCulture);
            }
        }

        internal static string Str45
        {
            get
            {
                return ResourceManager.GetString("Str45", _resourceCulture);
            }
        }

        internal static string Str46
        {
            get
            {
                return ResourceManager.GetString("Str46", _resourceCulture);
            }
        }

        internal static string Str47
        {
            get
            {
                return ResourceManager.GetString("Str47", _resourceCulture);
            }
        }

        internal static string Str48
        {
            get
            {
                return ResourceManager.GetString("Str48", _resourceCulture);
            }
        }

        internal static string Str49
        {
            get
            {
                return ResourceManager.GetString("Str49", _resourceCulture);
            }
        }

        internal static string Str50
        {
            get
            {
                return ResourceManager.GetString("Str50", _resourceCulture);
            }
        }
    }
}
