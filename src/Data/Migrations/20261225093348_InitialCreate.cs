/*
 * Builds the whole SQLite schema in one step: Up creates the identity tables, then the
 * competition, thrower, discipline catalog and translation tables, with their foreign keys and
 * indexes, and Down removes them all. Up creates each parent table before any table that points to
 * it, and Down drops children first, so no step refers to a table that is not there. Deleting a
 * competition cascades to its categories, manager assignments, registrations and disciplines, and
 * from those on to results. Groups, catalog definitions, throwers and categories have no cascade
 * from the rows that reference them, so with foreign keys enforced they cannot be deleted while
 * still in use.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CompetitionManager.Data.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Roles have a text primary key, so there is no autoincrement. The normalized name is
            // made unique by RoleNameIndex further down, which stops two roles that differ only in
            // letter case.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Identity user table with one extra required column, DomainName, which every user row
            // must fill. SQLite has no bool or date types, so flags are stored as INTEGER 0 or 1
            // and LockoutEnd as TEXT.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    DomainName = table.Column<string>(type: "TEXT", nullable: false),
                    UserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: true),
                    SecurityStamp = table.Column<string>(type: "TEXT", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // With the Sqlite:Autoincrement annotation, an id freed by deleting a competition is
            // never handed out again, so an id kept elsewhere cannot come to mean a different
            // competition. Dates, prices, MaxCompetitorCount and the texts may be left empty.
            // Bools and ints are required. DateOnly is stored as TEXT.
            migrationBuilder.CreateTable(
                name: "Competitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    StartDate = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    EndDate = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    IsHidden = table.Column<bool>(type: "INTEGER", nullable: false),
                    RegistrationOpen = table.Column<bool>(type: "INTEGER", nullable: false),
                    MaxCompetitorCount = table.Column<int>(type: "INTEGER", nullable: true),
                    LocalLanguage = table.Column<string>(type: "TEXT", maxLength: 6, nullable: false),
                    EnableMissingResultPenalty = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompetitionPriceEUR = table.Column<int>(type: "INTEGER", nullable: true),
                    CompetitionPriceLocal = table.Column<int>(type: "INTEGER", nullable: true),
                    CampingOnSiteAvailable = table.Column<bool>(type: "INTEGER", nullable: false),
                    TShirtAvailable = table.Column<bool>(type: "INTEGER", nullable: false),
                    TShirtPriceEUR = table.Column<int>(type: "INTEGER", nullable: true),
                    TShirtPriceLocal = table.Column<int>(type: "INTEGER", nullable: true),
                    TShirtLink = table.Column<string>(type: "TEXT", nullable: true),
                    EmailTemplateFooter = table.Column<string>(type: "TEXT", nullable: true),
                    EmailTemplateFooterLocal = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Competitions", x => x.Id);
                });

            // Groups of catalog definitions. Name is unique by IX_DisciplineGroups_Name, and
            // SortOrder is a required integer that every group must carry.
            migrationBuilder.CreateTable(
                name: "DisciplineGroups",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DisciplineGroups", x => x.Id);
                });

            // Throwers exist once for the whole system, not per competition. They join a
            // competition only through CompetitionThrowers. Code is required and unique by
            // IX_Throwers_Code, while Email may repeat or be empty.
            migrationBuilder.CreateTable(
                name: "Throwers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Code = table.Column<string>(type: "TEXT", maxLength: 10, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Gender = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    Surname = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Nickname = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Nationality = table.Column<string>(type: "TEXT", maxLength: 6, nullable: false),
                    ClubName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 254, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Throwers", x => x.Id);
                });

            // Key and value pairs per language, with no foreign key to any other table. The unique
            // index on LocalLanguage and Key allows at most one value for a key in each language.
            migrationBuilder.CreateTable(
                name: "Translations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    LocalLanguage = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Translations", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Removing a role removes its claims in the same delete.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Removing a user removes that user's claims.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "TEXT", nullable: false),
                    ProviderKey = table.Column<string>(type: "TEXT", nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The login provider and the provider's key together identify the row, so one
                    // external login maps to exactly one user.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Join table. Its composite key blocks the same role being assigned to a user
                    // twice.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Both foreign keys cascade, so deleting either the role or the user removes
                    // the link row.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    LoginProvider = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A user holds at most one token per provider and token name.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Categories belong to exactly one competition. Their names are not unique, so two
            // competitions may each have a category of the same name.
            migrationBuilder.CreateTable(
                name: "Categories",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Categories", x => x.Id);
                    // Deleting a competition deletes its categories.
                    table.ForeignKey(
                        name: "FK_Categories_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "ManagerAssignments",
                columns: table => new
                {
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    ManagerId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows a manager to be assigned to a given competition
                    // only once. A manager may still hold many competitions, and a competition
                    // many managers.
                    table.PrimaryKey("PK_ManagerAssignments", x => new { x.CompetitionId, x.ManagerId });
                    // Both links cascade, so removing either the user or the competition drops the
                    // assignment.
                    table.ForeignKey(
                        name: "FK_ManagerAssignments_AspNetUsers_ManagerId",
                        column: x => x.ManagerId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ManagerAssignments_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Catalog of discipline kinds, each in one group. Code (up to 60 characters) and Name
            // are each unique by IX_DisciplineDefinitions_Code and IX_DisciplineDefinitions_Name.
            // The three flags describe how the discipline is scored and split.
            migrationBuilder.CreateTable(
                name: "DisciplineDefinitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DisciplineGroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    Code = table.Column<string>(type: "TEXT", maxLength: 60, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    HasPositionsInsteadPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasDecimalPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDividedByGender = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DisciplineDefinitions", x => x.Id);
                    // No onDelete is given, so there is no cascade. A group still referenced by a
                    // definition cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DisciplineDefinitions_DisciplineGroups_DisciplineGroupId",
                        column: x => x.DisciplineGroupId,
                        principalTable: "DisciplineGroups",
                        principalColumn: "Id");
                });

            // One row per thrower registered in a competition. The surrogate Id lets Results point
            // at a single integer instead of a pair. Payment is a nullable REAL, while PaymentDone
            // is a separate required flag.
            migrationBuilder.CreateTable(
                name: "CompetitionThrowers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    ThrowerId = table.Column<int>(type: "INTEGER", nullable: false),
                    CategoryId = table.Column<int>(type: "INTEGER", nullable: false),
                    StartingNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    IsCampingOnSite = table.Column<bool>(type: "INTEGER", nullable: false),
                    WantTShirt = table.Column<bool>(type: "INTEGER", nullable: false),
                    TShirtSize = table.Column<string>(type: "TEXT", maxLength: 10, nullable: true),
                    PaymentDone = table.Column<bool>(type: "INTEGER", nullable: false),
                    Payment = table.Column<double>(type: "REAL", nullable: true),
                    DoNotSendRegistrationEmail = table.Column<bool>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CompetitionThrowers", x => x.Id);
                    // No cascade: a category that still has registrations cannot be deleted on its
                    // own.
                    table.ForeignKey(
                        name: "FK_CompetitionThrowers_Categories_CategoryId",
                        column: x => x.CategoryId,
                        principalTable: "Categories",
                        principalColumn: "Id");
                    // Deleting the competition removes its registrations, and through them their
                    // results.
                    table.ForeignKey(
                        name: "FK_CompetitionThrowers_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No cascade: a thrower with any registration cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CompetitionThrowers_Throwers_ThrowerId",
                        column: x => x.ThrowerId,
                        principalTable: "Throwers",
                        principalColumn: "Id");
                });

            // A competition's own instance of a catalog definition. It stores its own Name and its
            // own copy of the three flags, so its values live in this row, apart from the
            // definition's.
            migrationBuilder.CreateTable(
                name: "Disciplines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    HasPositionsInsteadPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasDecimalPoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDividedByGender = table.Column<bool>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    DisciplineDefinitionId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Disciplines", x => x.Id);
                    // Deleting the competition deletes its disciplines, and through them their
                    // results.
                    table.ForeignKey(
                        name: "FK_Disciplines_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No cascade: a definition used by any discipline cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Disciplines_DisciplineDefinitions_DisciplineDefinitionId",
                        column: x => x.DisciplineDefinitionId,
                        principalTable: "DisciplineDefinitions",
                        principalColumn: "Id");
                });

            // The key on CompetitionThrowerId and DisciplineId allows at most one result per
            // registered thrower per discipline. Points and BullseyeCount may both be empty, so a
            // row can exist before any score is entered.
            migrationBuilder.CreateTable(
                name: "Results",
                columns: table => new
                {
                    CompetitionThrowerId = table.Column<int>(type: "INTEGER", nullable: false),
                    DisciplineId = table.Column<int>(type: "INTEGER", nullable: false),
                    Points = table.Column<double>(type: "REAL", nullable: true),
                    BullseyeCount = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Results", x => new { x.CompetitionThrowerId, x.DisciplineId });
                    // Removing a registration removes its results.
                    table.ForeignKey(
                        name: "FK_Results_CompetitionThrowers_CompetitionThrowerId",
                        column: x => x.CompetitionThrowerId,
                        principalTable: "CompetitionThrowers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Removing a discipline removes its results, so deleting a discipline row also
                    // clears every score entered for it.
                    table.ForeignKey(
                        name: "FK_Results_Disciplines_DisciplineId",
                        column: x => x.DisciplineId,
                        principalTable: "Disciplines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns on its own. These indexes serve joins and
            // the lookups a cascading delete makes on the child table.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique on the normalized role name. SQLite lets several NULLs share a unique index,
            // so rows without a name do not clash.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // Unlike the user name index, EmailIndex is not unique, so several users may share a
            // normalized email.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Categories_CompetitionId",
                table: "Categories",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_CompetitionThrowers_CategoryId",
                table: "CompetitionThrowers",
                column: "CategoryId");

            // A thrower can be registered only once per competition. Because CompetitionId leads
            // this index, it also serves queries by competition, and no separate CompetitionId
            // index is created.
            migrationBuilder.CreateIndex(
                name: "IX_CompetitionThrowers_CompetitionId_ThrowerId",
                table: "CompetitionThrowers",
                columns: new[] { "CompetitionId", "ThrowerId" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CompetitionThrowers_ThrowerId",
                table: "CompetitionThrowers",
                column: "ThrowerId");

            // The unique Code and the unique Name indexes together reject a second catalog entry
            // that repeats either value.
            migrationBuilder.CreateIndex(
                name: "IX_DisciplineDefinitions_Code",
                table: "DisciplineDefinitions",
                column: "Code",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_DisciplineDefinitions_DisciplineGroupId",
                table: "DisciplineDefinitions",
                column: "DisciplineGroupId");

            migrationBuilder.CreateIndex(
                name: "IX_DisciplineDefinitions_Name",
                table: "DisciplineDefinitions",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_DisciplineGroups_Name",
                table: "DisciplineGroups",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Disciplines_CompetitionId",
                table: "Disciplines",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Disciplines_DisciplineDefinitionId",
                table: "Disciplines",
                column: "DisciplineDefinitionId");

            // The primary key already starts with CompetitionId. This index puts ManagerId first
            // to serve lookups of all competitions for one manager.
            migrationBuilder.CreateIndex(
                name: "IX_ManagerAssignments_ManagerId_CompetitionId",
                table: "ManagerAssignments",
                columns: new[] { "ManagerId", "CompetitionId" });

            // Only DisciplineId needs its own index. CompetitionThrowerId is already the leading
            // column of the Results primary key.
            migrationBuilder.CreateIndex(
                name: "IX_Results_DisciplineId",
                table: "Results",
                column: "DisciplineId");

            migrationBuilder.CreateIndex(
                name: "IX_Throwers_Code",
                table: "Throwers",
                column: "Code",
                unique: true);

            // Not unique: several throwers may share an email or have none.
            migrationBuilder.CreateIndex(
                name: "IX_Throwers_Email",
                table: "Throwers",
                column: "Email");

            // Supports searching and sorting throwers by surname, then name. It is not unique, so
            // namesakes are allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Throwers_Surname_Name",
                table: "Throwers",
                columns: new[] { "Surname", "Name" });

            // Enforces one value per key and language. LocalLanguage leads the index, so loading
            // every key for one language uses it too.
            migrationBuilder.CreateIndex(
                name: "IX_Translations_LocalLanguage_Key",
                table: "Translations",
                columns: new[] { "LocalLanguage", "Key" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables are dropped children first. Tables with no dependents go first, then the
            // tables they referenced, so no drop leaves a foreign key pointing at a table already
            // removed. Each drop also removes that table's indexes.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            migrationBuilder.DropTable(
                name: "ManagerAssignments");

            // Results goes early because it references both CompetitionThrowers and Disciplines,
            // which are dropped later.
            migrationBuilder.DropTable(
                name: "Results");

            migrationBuilder.DropTable(
                name: "Translations");

            // Roles and users can go only after the claim, login, role, token and manager
            // assignment tables that point to them are gone.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            migrationBuilder.DropTable(
                name: "AspNetUsers");

            // Registrations and disciplines go before Categories, Throwers, DisciplineDefinitions
            // and Competitions, which they reference.
            migrationBuilder.DropTable(
                name: "CompetitionThrowers");

            migrationBuilder.DropTable(
                name: "Disciplines");

            migrationBuilder.DropTable(
                name: "Categories");

            migrationBuilder.DropTable(
                name: "Throwers");

            // Definitions are dropped before groups, since each definition points to a group.
            migrationBuilder.DropTable(
                name: "DisciplineDefinitions");

            // Competitions comes this late because categories, registrations, disciplines and
            // manager assignments all referenced it.
            migrationBuilder.DropTable(
                name: "Competitions");

            // DisciplineGroups is last, once nothing references it any more.
            migrationBuilder.DropTable(
                name: "DisciplineGroups");
        }
    }
}
