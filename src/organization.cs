/*
 * Request and answer for organization data under FunctionId_Organization. The request names an
 * account, a departmentId, and offset and length values. The answer wraps an Organization, which
 * holds a total count, departments, members and a parents list, or it returns an error.
 */
using System.Collections.Generic;

namespace QuataVik
{
    public class OrganizationRequest
    {
        public OrganizationRequest()
        {
            this.function = FunctionId.FunctionId_Organization;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }

        public string departmentId { get; set; }

        public int offset { get; set; }

        public int length { get; set; }
    }

    public class Member
    {
        public string email { get; set; }

        public string name { get; set; }

        public string nickName { get; set; }

        public Member()
        {
        }
    }

    /// <summary>
    /// Department with its own email group fields. parent refers to another Department, so
    /// departments can be chained through this property.
    /// </summary>
    public class Department
    {
        public string id { get; set; }

        public string name { get; set; }

        public string emailGroupDisplayName { get; set; }

        public string emailGroup { get; set; }

        public Department parent { get; set; }

        public Department()
        {
        }

    }

    public class Organization
    {
        public int total { get; set; }

        public List<Department> departments { get; set; }

        public List<Member> members { get; set; }

        public List<Department> parents { get; set; }

        public Organization()
        {
        }

    }

    public class OrganizationAnswer
    {
        public OrganizationAnswer()
        {
            this.function = FunctionId.FunctionId_Organization;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public Organization organization { get; set; }

        public ErrorAnswer error { get; set; }
    }

}
