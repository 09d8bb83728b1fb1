using LiveChartsCore.SkiaSharpView.Avalonia;

namespace TouchstonePro.Utilities
{
    public class AveragedTrace
    {
        /// <summary>
        /// Draws Chart's averaged trace with SpectrumChart's average line, threshold and set dots.
        /// </summary>
        public static void Update(CartesianChart lvChart)
        {
            SpectrumChart.Update2(lvChart, false, false, true, false);
        }
    }
}
