/*
 * Defines two enums, one of object kinds and one of status values.
 */
namespace Norretor.SQLMon
{
    public enum ObjectTypes
    {
        Process,
        Job
    }

    public enum Statuses
    {
        Running,
        Sleeping,
        Suspended,
        Background,
        Runnable,
        All
    }
}
