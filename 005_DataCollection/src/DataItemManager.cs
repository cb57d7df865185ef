/*
 * Declares two parameterless void delegate types for report and update callbacks.
 */
namespace DataCollection
{
    public delegate void OnDataReportDelegate();

    public delegate void OnDataUpdateDelegate();

}
