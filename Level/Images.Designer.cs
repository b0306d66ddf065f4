namespace Level {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Images {
        
        private static global::System.Resources.ResourceManager MResourceManager;

        private static global::System.Globalization.CultureInfo MResourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(MResourceManager, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Level.Images", typeof(Images).Assembly);
                    MResourceManager = temp;
                }
                return MResourceManager;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return MResourceCulture;
            }
            set {
                MResourceCulture = value;
            }
        }

        public static global::System.Drawing.Icon Action {
            get {
                object obj = ResourceManager.GetObject("Action", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon AinMon {
            get {
                object obj = ResourceManager.GetObject("AinMon", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon AlarmClock {
            get {
                object obj = ResourceManager.GetObject("AlarmClock", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Analog {
            get {
                object obj = ResourceManager.GetObject("Analog", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon AnalogFunc {
            get {
                object obj = ResourceManager.GetObject("AnalogFunc", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon AnalogSwitch {
            get {
                object obj = ResourceManager.GetObject("AnalogSwitch", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon BadMark {
            get {
                object obj = ResourceManager.GetObject("BadMark", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon BattMon {
            get {
                object obj = ResourceManager.GetObject("BattMon", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon BookMark {
            get {
                object obj = ResourceManager.GetObject("BookMark", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Bulb {
            get {
                object obj = ResourceManager.GetObject("Bulb", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Cancel {
            get {
                object obj = ResourceManager.GetObject("Cancel", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon CfgAsNew {
            get {
                object obj = ResourceManager.GetObject("CfgAsNew", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Clipboard {
            get {
                object obj = ResourceManager.GetObject("Clipboard", MResourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Clock {
            get {
                object obj = ResourceManager.GetObject("Clock", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon CloneCopy {
            get {
                object obj = ResourceManager.GetObject("CloneCopy", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon CntMon {
            get {
                object obj = ResourceManager.GetObject("CntMon", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Comparator {
            get {
                object obj = ResourceManager.GetObject("Comparator", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Database {
            get {
                object obj = ResourceManager.GetObject("Database", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Delete {
            get {
                object obj = ResourceManager.GetObject("Delete", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Device {
            get {
                object obj = ResourceManager.GetObject("Device", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Dial {
            get {
                object obj = ResourceManager.GetObject("Dial", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Display {
            get {
                object obj = ResourceManager.GetObject("Display", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon DownFolder {
            get {
                object obj = ResourceManager.GetObject("DownFolder", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Download {
            get {
                object obj = ResourceManager.GetObject("Download", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon DownloadCfg {
            get {
                object obj = ResourceManager.GetObject("DownloadCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Engine {
            get {
                object obj = ResourceManager.GetObject("Engine", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Fall {
            get {
                object obj = ResourceManager.GetObject("Fall", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Filter {
            get {
                object obj = ResourceManager.GetObject("Filter", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon FlashDrive {
            get {
                object obj = ResourceManager.GetObject("FlashDrive", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Folder {
            get {
                object obj = ResourceManager.GetObject("Folder", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon FuelMeter {
            get {
                object obj = ResourceManager.GetObject("FuelMeter", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon gc075 {
            get {
                object obj = ResourceManager.GetObject("gc075", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap GoogleMaps {
            get {
                object obj = ResourceManager.GetObject("GoogleMaps", MResourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Gps {
            get {
                object obj = ResourceManager.GetObject("Gps", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Help {
            get {
                object obj = ResourceManager.GetObject("Help", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon IdButton {
            get {
                object obj = ResourceManager.GetObject("IdButton", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon IdCard {
            get {
                object obj = ResourceManager.GetObject("IdCard", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon InOut {
            get {
                object obj = ResourceManager.GetObject("InOut", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Input {
            get {
                object obj = ResourceManager.GetObject("Input", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Intern {
            get {
                object obj = ResourceManager.GetObject("Intern", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Lightning {
            get {
                object obj = ResourceManager.GetObject("Lightning", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Link {
            get {
                object obj = ResourceManager.GetObject("Link", MResourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Logic {
            get {
                object obj = ResourceManager.GetObject("Logic", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon MiSensor {
            get {
                object obj = ResourceManager.GetObject("MiSensor", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon NewCfg {
            get {
                object obj = ResourceManager.GetObject("NewCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon OpenCfg {
            get {
                object obj = ResourceManager.GetObject("OpenCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Output {
            get {
                object obj = ResourceManager.GetObject("Output", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Param {
            get {
                object obj = ResourceManager.GetObject("Param", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Phone {
            get {
                object obj = ResourceManager.GetObject("Phone", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon PidRegul {
            get {
                object obj = ResourceManager.GetObject("PidRegul", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Play {
            get {
                object obj = ResourceManager.GetObject("Play", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Point {
            get {
                object obj = ResourceManager.GetObject("Point", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Poly {
            get {
                object obj = ResourceManager.GetObject("Poly", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon QuadAnalog {
            get {
                object obj = ResourceManager.GetObject("QuadAnalog", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Raise {
            get {
                object obj = ResourceManager.GetObject("Raise", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon SaveCfg {
            get {
                object obj = ResourceManager.GetObject("SaveCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon SaveCfgAs {
            get {
                object obj = ResourceManager.GetObject("SaveCfgAs", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Scheduler {
            get {
                object obj = ResourceManager.GetObject("Scheduler", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Sender {
            get {
                object obj = ResourceManager.GetObject("Sender", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Switch {
            get {
                object obj = ResourceManager.GetObject("Switch", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Sync {
            get {
                object obj = ResourceManager.GetObject("Sync", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon SyncCfg {
            get {
                object obj = ResourceManager.GetObject("SyncCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Target {
            get {
                object obj = ResourceManager.GetObject("Target", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Text {
            get {
                object obj = ResourceManager.GetObject("Text", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon ThermoMeter {
            get {
                object obj = ResourceManager.GetObject("ThermoMeter", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon ThermoSched {
            get {
                object obj = ResourceManager.GetObject("ThermoSched", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Timer {
            get {
                object obj = ResourceManager.GetObject("Timer", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Timer2 {
            get {
                object obj = ResourceManager.GetObject("Timer2", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon TimeSwitch {
            get {
                object obj = ResourceManager.GetObject("TimeSwitch", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon Tracer {
            get {
                object obj = ResourceManager.GetObject("Tracer", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon TreeView {
            get {
                object obj = ResourceManager.GetObject("TreeView", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Tune {
            get {
                object obj = ResourceManager.GetObject("Tune", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Unit {
            get {
                object obj = ResourceManager.GetObject("Unit", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon UnitData {
            get {
                object obj = ResourceManager.GetObject("UnitData", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Upload {
            get {
                object obj = ResourceManager.GetObject("Upload", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon UploadCfg {
            get {
                object obj = ResourceManager.GetObject("UploadCfg", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon ValueMonitor {
            get {
                object obj = ResourceManager.GetObject("ValueMonitor", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        public static global::System.Drawing.Icon View {
            get {
                object obj = ResourceManager.GetObject("View", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon WallClock {
            get {
                object obj = ResourceManager.GetObject("WallClock", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon Wrench {
            get {
                object obj = ResourceManager.GetObject("Wrench", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Icon XmlFile {
            get {
                object obj = ResourceManager.GetObject("XmlFile", MResourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }
}
