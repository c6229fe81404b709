// Stand-in for the host suite's licence service. It ALWAYS refuses: IsLicensed is false for every
// product and Validate throws. No setting, key, date, flag or class lets anything pass it.
using System;
using System.ComponentModel.Composition;

namespace NorleZo.ArtemiSuite.Shared.Module;

public enum ProductCode
{
    ASM_00_BasicFramework,
    ASM_41_ShapeComparison
}

public interface ILicenseQuery
{
    /// <summary>Throws when the product is not licensed.</summary>
    void Validate(ProductCode product);
    bool IsLicensed(ProductCode product);
    string NotLicensedMessage(ProductCode product);
}

[Export(typeof(ILicenseQuery))]
public sealed class RefusingLicenseQuery : ILicenseQuery
{
    public void Validate(ProductCode product) => throw new UnauthorizedAccessException(NotLicensedMessage(product));

    public bool IsLicensed(ProductCode product) => false;

    public string NotLicensedMessage(ProductCode product) => $"No licence for {product}.";
}
