/*
 * Draws a price-history line chart inside a UI rectangle marked by two corner objects. RenderChart
 * reads those corners, destroys the old points and ticks, and maps each ChartPoint linearly from
 * the data range into the rectangle. It links neighbouring points with lines, adds four y-axis and
 * five x-axis labels, and restarts a reveal animation. LateUpdate plays that animation by widening
 * pointMask along pointMaskAnimation.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using ZenneTix;
using static Types;

public class CardPriceChartManager : MonoBehaviour
{
    /// <summary>
    /// float.MinValue marks that the mask's full width has not yet been captured.
    /// </summary>
    private float pointMaskWidthMax = float.MinValue;

    public GameObject bottomLeftChartPoint;
    public GameObject topRightChartPoint;
    public GameObject chartYAxisTickPrefab;
    public GameObject chartXAxisTickPrefab;
    public GameObject chartPointPrefab;

    public Transform chartPointParent;
    public Transform chartYAxisTickParent;
    public Transform chartXAxisTickParent;

    public RectTransform pointMask;
    public AnimationCurve pointMaskAnimation;

    private float pointMaskTimer;
    private float pointMaskTimerMax;

    private Vector2 chartBottomLeft;
    private Vector2 chartTopRight;

    private PricePointHandler lastPointRendered;
    private Vector3 lastPointPosition;

    public float extraLineDistance;

    private void LateUpdate()
    {
        if(pointMaskTimer < pointMaskTimerMax)
        {
            pointMaskTimer += Time.deltaTime;

            Vector2 sizeDelta = pointMask.sizeDelta;
            // The curve value scales the full mask width. For example, a curve value of 0.5 with a
            // full width of 300 gives 150.
            sizeDelta.x = pointMaskAnimation.Evaluate(pointMaskTimer) * pointMaskWidthMax;
            pointMask.sizeDelta = sizeDelta;
        }
    }

    #region Functions
    public void RenderChart(List<ChartPoint> chartPoints)
    {
        this.DetermineChartBounds();
        this.ClearChart();

        RenderDataset(chartPoints);

        pointMaskTimer = 0f;
        // The animation runs until the time of the curve's last key, so the curve needs at least
        // one key.
        pointMaskTimerMax = pointMaskAnimation.keys[pointMaskAnimation.keys.Length - 1].time;

        // The width is captured on the first render only, before LateUpdate has ever resized the
        // mask, so it is the mask's layout width.
        if(pointMaskWidthMax == float.MinValue)
        {
            pointMaskWidthMax = pointMask.sizeDelta.x;
        }
    }

    private void ClearChart()
    {
        foreach (Transform pricePoint in this.chartPointParent)
        {
            Destroy(pricePoint.gameObject);
        }
        // Destroy takes effect at the end of the frame, so detaching removes the children from the
        // parents right away.
        this.chartPointParent.DetachChildren();

        foreach (Transform tick in this.chartXAxisTickParent)
        {
            Destroy(tick.gameObject);
        }
        this.chartXAxisTickParent.DetachChildren();

        foreach (Transform tick in this.chartYAxisTickParent)
        {
            Destroy(tick.gameObject);
        }
        this.chartYAxisTickParent.DetachChildren();
    }

    private void RenderDataset(List<ChartPoint> chartPoints)
    {
        // chartPoints must be non-empty, because First throws on an empty sequence.
        float minYPoints = chartPoints.OrderBy(p => p.coordinates.y).First().coordinates.y;
        float maxYPoints = chartPoints.OrderByDescending(p => p.coordinates.y).First().coordinates.y;

        float minXPoints = chartPoints.OrderBy(p => p.coordinates.x).First().coordinates.x;
        float maxXPoints = chartPoints.OrderByDescending(p => p.coordinates.x).First().coordinates.x;

        float yDif = maxYPoints - minYPoints;
        float minOffset = 0.4f;
        // A flat or narrow range is widened to 0.8 around its middle. For example, prices all at
        // 2.0 give a window of 1.6 to 2.4, and prices all at 0.1 give 0 to 0.5 because the lower
        // bound is clamped at zero.
        if(yDif < minOffset * 2) //No change so offset the window
        {
            float middleY = minYPoints + yDif / 2;
            minYPoints = middleY - minOffset;
            minYPoints = Mathf.Clamp(minYPoints, 0, float.MaxValue);
            maxYPoints = middleY + minOffset;
        }

        float minYChart = chartBottomLeft.y;
        float minXChart = chartBottomLeft.x;
        float maxYChart = chartTopRight.y;
        float maxXChart = chartTopRight.x;

        RenderPoints(chartPoints,
            minYPoints, minXPoints, maxYPoints, maxXPoints,
            minYChart, minXChart, maxYChart, maxXChart);

        // The tick loop is inclusive, so 3 intervals give 4 y labels and 4 intervals give 5 x
        // labels.
        int yTickNumber = 3;

        RenderTicks(minYPoints, maxYPoints, minYChart, maxYChart, this.chartYAxisTickPrefab, this.chartYAxisTickParent, yTickNumber, true);

        int xTickNumber = 4;

        RenderTicks(minXPoints, maxXPoints, minXChart, maxXChart, this.chartXAxisTickPrefab, this.chartXAxisTickParent, xTickNumber, false);
    }

    /// <summary>
    /// Places nTicksToRender + 1 evenly spaced ticks from minChart to maxChart. For example, y from
    /// 1.6 to 2.4 with 3 intervals labels 1.6, about 1.87, about 2.13 and 2.4, each rounded to five
    /// cents by GetYLabel.
    /// </summary>
    private void RenderTicks(float minPoints, float maxPoints, float minChart, float maxChart, GameObject tickPrefab, Transform tickParent, int nTicksToRender, bool yAxis)
    {
        float pointsSegmentInterval = (maxPoints - minPoints) / nTicksToRender;
        float chartSegmentInterval = (maxChart - minChart) / nTicksToRender;

        for (int i = 0; i <= nTicksToRender; i++)
        {
            GameObject instantiated = Instantiate(tickPrefab);
            TextMeshProUGUI text = instantiated.GetComponentInChildren<TextMeshProUGUI>();
            instantiated.transform.SetParent(tickParent, false);

            Vector2 position = new Vector2();

            float offsetOnChart = minChart + (chartSegmentInterval * i);

            if (yAxis)
            {
                position.y = offsetOnChart;

                float valueOnPoints = minPoints + (pointsSegmentInterval * i);
                text.text = GetYLabel(valueOnPoints);
            }
            else
            {
                position.x = offsetOnChart;

                // X labels truncate the data value to an int before it is formatted as a turns-ago
                // string.
                int valueOnPoints = (int)(minPoints + (pointsSegmentInterval * i));
                text.text = GetXLabel(valueOnPoints);
            }

            instantiated.transform.localPosition = position;
        }
    }

    /// <summary>
    /// Each new point is linked by the previous point's handler, which draws a line from itself to
    /// the new position and receives the new point's price events. The final point's line sprite is
    /// hidden afterwards.
    /// </summary>
    private void RenderPoints(List<ChartPoint> chartPoints,
        float minYPoints, float minXPoints, float maxYPoints, float maxXPoints,
        float minYChart, float minXChart, float maxYChart, float maxXChart)
    {
        int i = 0;
        foreach (ChartPoint chartPoint in chartPoints)
        {
            float xOffsetOnChart = DetermineCoordOffsetOnChart(minXPoints, maxXPoints, minXChart, maxXChart, chartPoint.coordinates.x);
            float yOffsetOnChart = DetermineCoordOffsetOnChart(minYPoints, maxYPoints, minYChart, maxYChart, chartPoint.coordinates.y);

            Vector3 position = Vector3.zero;

            position.x = minXChart + xOffsetOnChart;
            position.y = minYChart + yOffsetOnChart;

            GameObject instantiated = Instantiate(this.chartPointPrefab);
            PricePointHandler pricePointHandler = instantiated.GetComponent<PricePointHandler>();
            instantiated.transform.SetParent(this.chartPointParent, false);
            pricePointHandler.transform.localPosition = position;
            pricePointHandler.SetPointHoverText(GetXLabel((int)chartPoint.coordinates.x),
                GetYLabel(chartPoint.coordinates.y));

            if(lastPointRendered != null)
            {
                lastPointRendered.RenderLine(
                    position, lastPointPosition, this.extraLineDistance);
                lastPointRendered.LoadPriceEvents(chartPoint.priceEventsOnPoint);
            }

            pricePointHandler.SetPurchasedAtYOffset(yOffsetOnChart);
            pricePointHandler.TogglePurchasedAtLine(chartPoint.purchasedAtPoint);
            // Purchased-at text is shifted for points past the middle. For example, with 10
            // points, indices 6 to 9 are shifted.
            if (chartPoint.purchasedAtPoint && i > chartPoints.Count / 2)
            {
                pricePointHandler.OffsetPurchasedAtText();
            }

            lastPointPosition = position;
            lastPointRendered = pricePointHandler;
            i++;
        }

        // lastPointRendered must be set by this point, which holds when chartPoints is non-empty.
        lastPointRendered.lineSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps pointCoord proportionally from the data range onto the chart length. For example, a
    /// range of 1.6 to 2.4 with a chart length of 200 maps 2.0 to 100. An empty data range places
    /// every point at half the length.
    /// </summary>
    private float DetermineCoordOffsetOnChart(float minPoints, float maxPoints, float minChart, float maxChart, float pointCoord)
    {
        float chartDif = maxChart - minChart;
        if(maxPoints == minPoints)
        {
            return 0.5f * chartDif;
        }
        float percent = (maxPoints - pointCoord) / (maxPoints - minPoints);
        float offsetOnChart = Mathf.Abs(1f - percent) * chartDif;
        return offsetOnChart;
    }

    private void DetermineChartBounds()
    {
        // The corners are read as local positions, and points and ticks are placed using the same
        // coordinates.
        this.chartBottomLeft = this.bottomLeftChartPoint.GetComponent<RectTransform>().localPosition;

        this.chartTopRight = this.topRightChartPoint.GetComponent<RectTransform>().localPosition;
    }

    private string GetXLabel(int xValue)
    {
        return ManagerUtility.GetManager<WeekManager>().GetTurnsAgoString(xValue);
    }

    private string GetYLabel(float yValue)
    {
        // Prices are rounded to the nearest five cents before being formatted with a dollar sign.
        return ToTextUtilities.GetMoneyToString(MathUtilities.RoundToFiveCents((decimal)yValue), includeDollarSign: true);
    }
    #endregion
}
