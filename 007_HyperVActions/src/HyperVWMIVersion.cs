namespace HyperVActions
{
    /// <summary>
    /// The Hyper V WMI namespace a host offers: root\virtualization (version 1) or root\virtualization\v2.
    /// </summary>
    public enum HyperVWMIVersion
    {
        None,
        HyperV1,
        HyperV2
    }
}
