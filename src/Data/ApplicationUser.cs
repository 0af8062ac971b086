/*
 * Extends the Identity user with a DomainName text and the user's manager assignments to
 * competitions.
 */
using Microsoft.AspNetCore.Identity;

namespace CompetitionManager.Data;

public class ApplicationUser : IdentityUser
{
    public string DomainName { get; set; } = string.Empty;
    public ICollection<ManagerAssignment> ManagerAssignments { get; set; } = new List<ManagerAssignment>();
}
