/*
 * The kind of package that the wizard builds from the downloaded software.
 */
namespace RennoNia
{
    public enum PackageType
    {
        Exe,
        Msi
    }
}
