namespace QuataVik
{
    /// <summary>
    /// What a ContactMemberItem stands for: a person with an address, or a department.
    /// </summary>
    public enum ContactMemberItemType
    {
        Item_Contact,
        Item_Department
    }
}
