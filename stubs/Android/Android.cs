/*
 * Stand-in for the Android and Java types that the app's Android head uses; Android is not on this
 * machine. Activities run on the device stand-in (Device.cs): no other app runs here, so an activity
 * started for a result is answered Canceled. Settings.Secure.AndroidId is a stable id of this
 * machine, Locale.Default comes from LANG, the AssetManager reads the Assets/ folder beside the
 * build and MediaPlayer prints what it starts and stops. The text and layout types only hold their
 * values: no renderer draws here.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidDevice.Current.Print("[activity] " + intent.Action + ": no app here answers it, so it is cancelled");
            // The result carries null data and is queued on the main loop, so it arrives only
            // after this call has returned.
            AndroidDevice.Current.Loop.Post(() => OnActivityResult(requestCode, Result.Canceled, null));
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public AssetManager Assets { get; } = new AssetManager();
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }
    }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path)) throw new FileNotFoundException("No asset " + fileName, fileName);
            return new AssetFileDescriptor(fileName);
        }
    }

    public class AssetFileDescriptor
    {
        internal AssetFileDescriptor(string fileName)
        {
            FileName = fileName;
        }

        internal string FileName { get; private set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId) return null;
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                if (id.Length < 16) id = Environment.MachineName.GetHashCode().ToString("x16");
                return id.Substring(0, 16);
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            Console.Error.WriteLine("I/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        string _fileName;

        public bool Looping { get; set; }
        public bool IsPlaying { get; private set; }

        public void SetDataSource(AssetFileDescriptor afd)
        {
            _fileName = afd.FileName;
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// The blank placeholder clips end as soon as they start, unless they repeat.
        /// </summary>
        public void Start()
        {
            IsPlaying = Looping;
            AndroidDevice.Current.Print("[sound] playing " + _fileName + (Looping ? " (repeating)" : ""));
        }

        public void Stop()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            AndroidDevice.Current.Print("[sound] stopped " + _fileName);
        }

        public void Release()
        {
            IsPlaying = false;
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public interface IOnLayoutChangeListener
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// The body is empty: the listener is neither kept nor called, unlike Android, which calls
        /// it after layout passes that change the view's bounds.
        /// </summary>
        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener)
        {
        }

        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener)
        {
        }
    }

    public class ViewGroup : View
    {
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction
    {
        None = 1,
        NoExtractUi = 268435456
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public string Text { get; set; } = "";
        public int MaxLines { get; private set; }
        public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        /// <summary>
        /// This sets only the maximum. Android's SetLines fixes both the minimum and the maximum,
        /// so there the view is exactly that many lines tall.
        /// </summary>
        public void SetLines(int lines)
        {
            MaxLines = lines;
        }

        /// <summary>
        /// The unit is ignored and the size is stored as given, unlike Android, which converts sp
        /// and dip by the display's density.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
        {
            Paint.TextSize = size;
        }
    }

    public class EditText : TextView
    {
    }
}

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(Paint paint)
        {
            TextSize = paint.TextSize;
        }

        public float TextSize { get; set; } = 14;

        public float MeasureText(string text)
        {
            // A rough estimate of half the text size per character, so 10 characters at 14 give
            // 70, unlike Android, which measures each glyph of the typeface.
            return text.Length * TextSize / 2;
        }
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
        public TextPaint()
        {
        }

        public TextPaint(Android.Graphics.Paint paint) : base(paint)
        {
        }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment
        {
            AlignNormal,
            AlignOpposite,
            AlignCenter
        }

        public int Height { get; protected set; }
    }

    public class StaticLayout : Layout
    {
        /// <summary>
        /// Text wraps by total width only, ignoring word breaks, alignment and includepad. For
        /// example, 10 characters at 14 measure 70, which in width 30 gives 3 lines and a height of
        /// 42 at spacing 1 and 0.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            float lineWidth = paint.MeasureText(source);
            int lines = width > 0 ? (int)Math.Ceiling(lineWidth / width) : 1;
            Height = (int)Math.Ceiling(Math.Max(lines, 1) * paint.TextSize * spacingmult + spacingadd);
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public sealed class String : Object
    {
    }
}

namespace Java.Util
{
    public class Locale
    {
        public Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public string Language { get; private set; }
        public string Country { get; private set; }

        /// <summary>
        /// The locale of LANG (such as en_GB.UTF-8); C, POSIX or none reads as English.
        /// </summary>
        public static Locale Default
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? "").Split('.', '@')[0];
                string[] parts = lang.Split('_');
                if (parts[0].Length == 0 || parts[0] == "C" || parts[0] == "POSIX") return new Locale("en", "");
                return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }

        public override string ToString()
        {
            return Country.Length > 0 ? Language + "_" + Country : Language;
        }
    }
}
