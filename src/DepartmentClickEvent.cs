using System;

namespace QuataVik
{
    /// <summary>
    /// Raised by a breadcrumb button; sender is the Button, whose Tag is the Department.
    /// </summary>
    public delegate void DepartmentClickEvent(object sender, EventArgs e);
}
