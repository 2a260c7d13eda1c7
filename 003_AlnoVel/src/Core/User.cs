using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlnoVel.Core
{
    /// <summary>
    /// Contains details about a user record stored in the AlnoVel cloud
    /// </summary>
    public class User
    {
        /// <summary>
        /// Id is the record's own string key, separate from UUID. Both are set only from within
        /// this assembly.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; internal set; }

        /// <summary>
        /// The unique identifier of the user
        /// </summary>
        [JsonProperty("uuid")]
        public Guid UUID { get; internal set; }

        /// <summary>
        /// The email address stored in the user record
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; internal set; }

        /// <summary>
        /// The name stored in the user record
        /// </summary>
        [JsonProperty("username")]
        public string Name { get; internal set; } = @"Unknown User";

        /// <summary>
        /// The role of the user record
        /// </summary>
        [JsonProperty("role")]
        public string Role { get; internal set; } = @"User";

        /// <summary>
        /// The collection of account ids owned by the user   
        /// </summary>
        [JsonProperty("accounts")]
        public Guid[] Accounts { get; internal set; }

        /// <summary>
        /// The collection of projects owned by the user
        /// </summary>
        [JsonProperty("projects")]
        public Project[] Projects { get; set; } = Array.Empty<Project>();

        [JsonProperty("ownedAccountId")]
        public string OwnedAccountId { get; internal set; }

        [JsonProperty("status")]
        public string Status { get; internal set; }

        /// <summary>
        /// Detects if the user record has projects
        /// </summary>
        /// <returns>True if the user record has one or more projects</returns>
        public bool HasProjects()
        {
            // When Projects is null, the null-conditional gives null and null > 0 is false, so a
            // null array counts as having no projects.
            return Projects?.Length > 0;
        }

        /// <summary>
        /// Gets the project name and ids.
        /// </summary>
        /// <param name="includeArchived">Indicates that archived projects should be included in the collection</param>
        /// <returns>Returns a tuple in the form of <List<string>, <List<string>> where item 1 is the project names and item 2 is the project ids</returns>
        public (List<string>, List<string>) GetProjectIdentifiers(bool includeArchived = false)
        {
            List<string> names = new List<string>();
            List<string> ids = new List<string>();
            // Projects must not be null here, or the loop throws. Names and ids are added in the
            // same pass, so item 1 and item 2 stay index-aligned.
            foreach (Project project in Projects)
            {
                // Archived projects are left out unless includeArchived is true.
                if (!includeArchived && project.Archived)
                {
                    continue;
                }
                names.Add(project.Name);
                ids.Add(project.UUID.ToString());
            }
            return (names, ids);
        }

        public override string ToString()
        {
            // With the defaults this gives "<User>: Unknown User".
            return $@"<{Role}>: {Name}";
        }

        /// <summary>
        /// Just the project id and name, read from "projectId" and "name".
        /// </summary>
        public class FlatProject
        {
            [JsonProperty("projectId")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            public override string ToString()
            {
                return $@"<Project>: {Name}";
            }
        }
    }
}
