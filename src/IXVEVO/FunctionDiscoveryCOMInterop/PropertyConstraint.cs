namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://learn.microsoft.com/windows/win32/api/functiondiscoveryconstraints/ne-functiondiscoveryconstraints-propertyconstraint
    //Native values.
    internal enum PropertyConstraint
    {
        QC_EXISTS = 7
    } // enum PropertyConstraint
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
