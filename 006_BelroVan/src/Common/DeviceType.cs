/*
 * Declares two separate enums. DeviceType runs from Notebook = 0 to Detachable = 5, and
 * ChassisTypes runs from Other = 1 to StickPC = 36 with no gaps. Names they share carry different
 * numbers, such as Notebook (0 against 10) and Tablet (3 against 30), so casting from one enum to
 * the other gives the wrong member.
 */
namespace BelroVan.Common
{
    public enum DeviceType
    {
        Notebook, Desktop, AllInOne, Tablet, Convertible, Detachable
    }

    public enum ChassisTypes
    {
        Other = 1,
        Unknown,
        Desktop,
        LowProfileDesktop,
        PizzaBox,
        MiniTower,
        Tower,
        Portable,
        Laptop,
        Notebook,
        Handheld,
        DockingStation,
        AllInOne,
        SubNotebook,
        SpaceSaving,
        LunchBox,
        MainSystemChassis,
        ExpansionChassis,
        SubChassis,
        BusExpansionChassis,
        PeripheralChassis,
        RAIDChassis,
        RackMountChassis,
        SealedCasePC,
        MultiSystemChassis,
        CompactPCI,
        AdvancedTCA,
        Blade,
        BladeEnclosure,
        Tablet,
        Convertible,
        Detachable,
        IoTGateway,
        EmbeddedPC,
        MiniPC,
        StickPC
    }
}
