/*
 * Builds ZXing scanner options whose camera-resolution callback takes the last offered resolution
 * on iOS. Elsewhere it picks one matched to the display's aspect ratio, or, for partial scans, one
 * chosen by pixel count.
 */
using System.Linq;
using Xamarin.Essentials;
using ZXing.Mobile;

namespace ZALVERO.Shared.Utils
{
    public static class ScanUtil
    {
		public static MobileBarcodeScanningOptions GetScanOptions(ScanType scanType = ScanType.Full)
		{
			return new MobileBarcodeScanningOptions
			{
				InitialDelayBeforeAnalyzingFrames = 50,
				DelayBetweenAnalyzingFrames = 50,
				DelayBetweenContinuousScans = 100,
				AutoRotate = true,

				DisableAutofocus = false,
				UseCode39ExtendedMode = false,
				CameraResolutionSelector = availableResolutions =>
				{
					// On iOS the last list entry is taken unfiltered, and scanType is used only on
					// the other branch.
					return App.IsiOS 
						? availableResolutions[availableResolutions.Count - 1] 
						: SelectLowestResolutionMatchingDisplayAspectRatio(availableResolutions, scanType);
				}
			};
		}

		public static CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(System.Collections.Generic.List<CameraResolution> availableResolutions, ScanType scanType)
        {
			// Partial scans skip aspect matching entirely and choose by pixel count instead.
			if (scanType == ScanType.Partial)
			{
				return GetResolutionForPartialScan(availableResolutions);
			}

            //this will be our selection
            CameraResolution result = null;

            //mobile land mode is a desired default aspect ration (will not work for iOS)
            double targetRatio = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Width;
            double aspectTolerance = 0.10;

            //we want minimal resolution otherwise things will slow to much, so we limit height to this
            var minHeight = DeviceDisplay.MainDisplayInfo.Height;
            var bestMinDiff = double.MaxValue;

            // For example, a 1920x1080 portrait display gives a target of 1.778. Both 1280x720 and
            // 1920x1080 pass the filter, with height differences of 1200 and 840, so 1920x1080
            // wins. The strict < keeps the first of equally close heights, and null is returned
            // when nothing passes.
            foreach (var r in availableResolutions.Where(r =>
                r.Width > 720 &&
                System.Math.Abs((double)r.Width / r.Height - targetRatio) < aspectTolerance))
            {

                //try to find best resolution for given height
                if (System.Math.Abs(r.Height - minHeight) < bestMinDiff)
                {
                    bestMinDiff = System.Math.Abs(r.Height - minHeight);
                    result = r;
                }
            }
            return result;
        }

		private static CameraResolution GetResolutionForPartialScan(System.Collections.Generic.List<CameraResolution> availableResolutions)
        {
            // Prefers a resolution of exactly 1183744 pixels. Otherwise it takes the largest one
            // below that count, and null when none is smaller.
            var closestFullHD = availableResolutions.Where(r => r.Height * r.Width == 1183744);

            if (closestFullHD.Any())
            {
                return closestFullHD.FirstOrDefault();
            }

            var closeFormat = availableResolutions.Where(r => r.Height * r.Width < 1183744);
            return closeFormat.OrderByDescending(r => r.Height * r.Width).FirstOrDefault();
        }

    }
}
