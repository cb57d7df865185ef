/*
 * Reports the LCD brightness at the start and at the end of a state period, as strings. The raw
 * value comes from DataProviderHelper under "usage_situation_1"/"lcd_brightness". Initialize and
 * RefreshData parse it into the start value. Each read of LcdEndBrightness fetches a fresh value,
 * records it as the end and also makes it the next start. NewValue returns the raw string without
 * touching either field.
 */
using Logging;
using CyviVio;
using System;

namespace DataCollection.DataItems.Usage_situation_1
{
    public class LcdBrightnessData : DataBase
    {
        /// <summary>
        /// Stays 0 until a parse succeeds; a failed parse in Initialize or RefreshData leaves the
        /// previous value in place.
        /// </summary>
        private int _start_brightness;
        private int _end_brightnesss;


        static public LcdBrightnessData Instance { get; } = new LcdBrightnessData();
        private LcdBrightnessData() { }

        public override void Initialize()
        {
            Logger.Log(Logger.LogSeverity.Info, "Initialize begin");
            try
            {
                base.Initialize();
                // int.Parse throws on the empty string returned when the request fails; the catch
                // logs it and the old start value is kept.
                _start_brightness = int.Parse(LcdBrightnessGetImpl());
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "Initialize has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "Initialize end");
        }

        public override void RefreshData()
        {
            Logger.Log(Logger.LogSeverity.Info, "RefreshData begin");
            try
            {
                base.RefreshData();
                _start_brightness = int.Parse(LcdBrightnessGetImpl());
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "RefreshData has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "RefreshData end");
        }

        public string LcdStartBrightness
        {
            get
            {
                try
                {
                    return _start_brightness.ToString();
                }catch(Exception ex) 
                    {
                    Logger.Log(Logger.LogSeverity.Debug, "LcdStartBrightness Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }

        public string LcdEndBrightness
        {
            get
            {
                try
                {
                    // Reading this property has a side effect: it shifts the stored start
                    // brightness.
                    return LcdEndBrightnessGetImpl();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Debug, "LcdEndBrightness Getter has exception: " + ex.Message);
                }
                return string.Empty;
            }
        }
        private string LcdEndBrightnessGetImpl()
        {
            Logger.Log(Logger.LogSeverity.Info, "LcdEndBrightnessGetImpl begin");
            string brightnesss = string.Empty;
            try
            {
                // If the parse throws, both stored values keep their previous contents and
                // brightnesss stays empty.
                _end_brightnesss = int.Parse(LcdBrightnessGetImpl());
                // The end of this period becomes the start of the next, so consecutive periods
                // chain without an extra read.
                _start_brightness = _end_brightnesss;
                brightnesss = _end_brightnesss.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "LcdEndBrightnessGetImpl has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "LcdEndBrightnessGetImpl end, brightnesss: " + brightnesss);
            // On failure, returns the last successful end value (0 if there was none) rather than
            // an empty string.
            if (!string.IsNullOrEmpty(brightnesss))
            {
                return brightnesss;
            }
            return _end_brightnesss.ToString();
        }
        private string LcdBrightnessGetImpl()
        {
            Logger.Log(Logger.LogSeverity.Info, "LcdBrightnessGetImpl begin");
            string brightnesss = string.Empty;
            try
            {
                // Any exception is logged and an empty string returned, so callers must handle ""
                // as well as text that does not parse.
                brightnesss = DataProviderHelper.Instance.RequestData("usage_situation_1", "lcd_brightness");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LogSeverity.Debug, "LcdBrightnessGetImpl has exception: " + ex.Message);
            }
            Logger.Log(Logger.LogSeverity.Info, "LcdBrightnessGetImpl end, brightnesss: " + brightnesss);
            return brightnesss;
        }

        /// <summary>
        /// PowerPredictHelper uses this for the lcd end brightness parameter; unlike
        /// LcdEndBrightness, it leaves both stored values unchanged.
        /// </summary>
        public string NewValue()
        {
            return LcdBrightnessGetImpl();
        }
    }
}
