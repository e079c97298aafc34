// Stand-in for ZXing.Net.Mobile's scanning options (no registry serves it here): the settings the
// app passes to the camera, kept as given.
using System;
using System.Collections.Generic;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
        public bool AutoRotate { get; set; }
        public bool DisableAutofocus { get; set; }
        public bool UseCode39ExtendedMode { get; set; }
        public Func<List<CameraResolution>, CameraResolution> CameraResolutionSelector { get; set; }
    }

    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
