/*
 * Builds the starting schema in Up and removes it in Down, fifteen tables in each direction. Every
 * table has an integer Id primary key; decimals and dates are stored as TEXT, booleans as INTEGER
 * and logos as BLOB. Up creates tables in dependency order, starting with Competitions,
 * DataCompetitors and Hills, which reference nothing. It ends by adding one non-unique index per
 * foreign-key column. Down drops each table only after every table that references it is gone.
 * Seven of the eight links to Competitions cascade on delete, so removing a competition also
 * removes its classes, teams and competitors, and through those their laps and rounds.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelreLin.App.Migrations
{
    /// <summary>Up/Down of the first migration (its Designer is 005 K-Jump/Migrations): the tables as the
    /// 20221120130533_course-information target model has them, less the three columns that migration adds,
    /// plus Rounds.DisplayGate, which 20230204130801_Courses renames.</summary>
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Competitions is the root of the schema, with eight tables holding a CompetitionId
            // that points here. Its int columns without nullable, such as CcTagMode,
            // LapTimingMode, PrologueTimingMode and Type, may never be null, while the names,
            // logos, StartTime and the PointFactor decimal may be.
            migrationBuilder.CreateTable(
                name: "Competitions",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CcTagMode = table.Column<int>(type: "INTEGER", nullable: false),
                    Club = table.Column<string>(type: "TEXT", nullable: true),
                    CombinedFormat = table.Column<int>(type: "INTEGER", nullable: false),
                    CombinedGates = table.Column<int>(type: "INTEGER", nullable: false),
                    CombinedWave1 = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedWave2 = table.Column<int>(type: "INTEGER", nullable: true),
                    CustomClassOrder = table.Column<bool>(type: "INTEGER", nullable: false),
                    LapTimingMode = table.Column<int>(type: "INTEGER", nullable: false),
                    Logo1 = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Logo2 = table.Column<byte[]>(type: "BLOB", nullable: true),
                    LogoFooter = table.Column<byte[]>(type: "BLOB", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Place = table.Column<string>(type: "TEXT", nullable: true),
                    PointFactor = table.Column<decimal>(type: "TEXT", nullable: true),
                    PrologueInterval = table.Column<int>(type: "INTEGER", nullable: true),
                    PrologueTimingMode = table.Column<int>(type: "INTEGER", nullable: false),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Competitions", x => x.Id);
                });

            // DataCompetitors has no foreign key, so its rows sit outside any competition and
            // survive when competitions are deleted. Competitors link to it through a nullable
            // DataCompetitorId. Besides Id, Gender is its only required column; FISCode, Seed, the
            // name fields and the Meas* decimals may all be null.
            migrationBuilder.CreateTable(
                name: "DataCompetitors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Birthdate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Club = table.Column<string>(type: "TEXT", nullable: true),
                    CombinedTag = table.Column<string>(type: "TEXT", nullable: true),
                    District = table.Column<string>(type: "TEXT", nullable: true),
                    FISCode = table.Column<int>(type: "INTEGER", nullable: true),
                    Firstname = table.Column<string>(type: "TEXT", nullable: true),
                    FisFirstname = table.Column<string>(type: "TEXT", nullable: true),
                    FisLastname = table.Column<string>(type: "TEXT", nullable: true),
                    Gender = table.Column<int>(type: "INTEGER", nullable: false),
                    Lastname = table.Column<string>(type: "TEXT", nullable: true),
                    MeasArm = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasComment = table.Column<string>(type: "TEXT", nullable: true),
                    MeasCrotch = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasFoot = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasHeight = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasNeck = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasSkis = table.Column<decimal>(type: "TEXT", nullable: true),
                    MeasTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    MeasuredBy = table.Column<string>(type: "TEXT", nullable: true),
                    Nation = table.Column<string>(type: "TEXT", nullable: true),
                    Seed = table.Column<int>(type: "INTEGER", nullable: true),
                    Team = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataCompetitors", x => x.Id);
                });

            // Hills also stands alone and is reached from HillsInfo and Classes. Besides Id,
            // KPoint and MeterValue are its only required columns, so a hill row cannot be stored
            // without both. The factor, size and record decimals, JuryDistance and Name may be
            // null.
            migrationBuilder.CreateTable(
                name: "Hills",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    GateFactor = table.Column<decimal>(type: "TEXT", nullable: true),
                    HeadFactor = table.Column<decimal>(type: "TEXT", nullable: true),
                    HillRecord = table.Column<decimal>(type: "TEXT", nullable: true),
                    HillSize = table.Column<decimal>(type: "TEXT", nullable: true),
                    JuryDistance = table.Column<int>(type: "INTEGER", nullable: true),
                    KPoint = table.Column<decimal>(type: "TEXT", nullable: false),
                    MeterValue = table.Column<decimal>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    TailFactor = table.Column<decimal>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Hills", x => x.Id);
                });

            // MasterClasses belong to exactly one competition through a required CompetitionId.
            // Classes may point here through a nullable MasterClassId, so one master class can be
            // named by zero, one or many classes.
            migrationBuilder.CreateTable(
                name: "MasterClasses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    Distance = table.Column<decimal>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    PointFactor = table.Column<decimal>(type: "TEXT", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Wave1 = table.Column<int>(type: "INTEGER", nullable: true),
                    Wave2 = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MasterClasses", x => x.Id);
                    // Deleting a competition deletes its master classes. The Classes link to
                    // MasterClasses has no delete action of its own, so it never clears
                    // MasterClassId on classes that point at them.
                    table.ForeignKey(
                        name: "FK_MasterClasses_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // MissingBibs rows hold a required Number and Combined flag. Unlike the other
            // per-competition tables, CompetitionId here is nullable, so a row may belong to no
            // competition. Nothing makes Number unique, so the same number can be stored twice.
            migrationBuilder.CreateTable(
                name: "MissingBibs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: true),
                    Combined = table.Column<bool>(type: "INTEGER", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MissingBibs", x => x.Id);
                    // No onDelete argument is given, so the default NoAction applies. Deleting a
                    // competition neither removes nor nulls its MissingBibs rows, and with foreign
                    // keys enforced that delete is refused while any row still points at it.
                    table.ForeignKey(
                        name: "FK_MissingBibs_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id");
                });

            // RoundsInfo rows belong to one competition and are referenced by both ClassRoundsInfo
            // and Rounds. OrderIndex is required but has no unique index, so two rows of one
            // competition can share a position. Trial, CombinedTrial and Style are required flags;
            // QualifiedNumber and StartTime may be null.
            migrationBuilder.CreateTable(
                name: "RoundsInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    CombinedTrial = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    OrderIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    QualifiedNumber = table.Column<int>(type: "INTEGER", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Style = table.Column<bool>(type: "INTEGER", nullable: false),
                    Trial = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoundsInfo", x => x.Id);
                    // This cascades from Competitions. ClassRoundsInfo and Rounds in turn cascade
                    // from RoundsInfo, so a competition delete reaches those rows along this path
                    // as well as through Classes and Competitors.
                    table.ForeignKey(
                        name: "FK_RoundsInfo_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // TeamClasses holds only a Name and an optional CombinedStartTime per competition, and
            // it cascades away with its competition. JumpingTeams point here through a nullable
            // TeamClassId.
            migrationBuilder.CreateTable(
                name: "TeamClasses",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    CombinedStartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TeamClasses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TeamClasses_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // HillsInfo joins a competition to a hill, each through a required key. The numbered
            // Designation, Person and Jury columns run from 1 to 7, and the Judge columns run from
            // A to E. Jury1 to Jury7 and NumJudges are required, but nothing in the schema ties
            // NumJudges to how many Judge columns are filled. No unique index covers the pair of
            // keys, so one competition and hill can have several rows.
            migrationBuilder.CreateTable(
                name: "HillsInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    HillId = table.Column<int>(type: "INTEGER", nullable: false),
                    Designation1 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation2 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation3 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation4 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation5 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation6 = table.Column<string>(type: "TEXT", nullable: true),
                    Designation7 = table.Column<string>(type: "TEXT", nullable: true),
                    JudgeA = table.Column<string>(type: "TEXT", nullable: true),
                    JudgeB = table.Column<string>(type: "TEXT", nullable: true),
                    JudgeC = table.Column<string>(type: "TEXT", nullable: true),
                    JudgeD = table.Column<string>(type: "TEXT", nullable: true),
                    JudgeE = table.Column<string>(type: "TEXT", nullable: true),
                    Jury1 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury2 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury3 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury4 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury5 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury6 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Jury7 = table.Column<bool>(type: "INTEGER", nullable: false),
                    NumJudges = table.Column<int>(type: "INTEGER", nullable: false),
                    Person1 = table.Column<string>(type: "TEXT", nullable: true),
                    Person2 = table.Column<string>(type: "TEXT", nullable: true),
                    Person3 = table.Column<string>(type: "TEXT", nullable: true),
                    Person4 = table.Column<string>(type: "TEXT", nullable: true),
                    Person5 = table.Column<string>(type: "TEXT", nullable: true),
                    Person6 = table.Column<string>(type: "TEXT", nullable: true),
                    Person7 = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HillsInfo", x => x.Id);
                    // Both foreign keys cascade, so a HillsInfo row is removed when either its
                    // competition or its hill is deleted.
                    table.ForeignKey(
                        name: "FK_HillsInfo_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // This is the only cascade from Hills. Deleting a hill removes its HillsInfo
                    // rows, but the Classes link to Hills has no delete action, so classes that
                    // use the hill are not touched.
                    table.ForeignKey(
                        name: "FK_HillsInfo_Hills_HillId",
                        column: x => x.HillId,
                        principalTable: "Hills",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Classes belong to one competition and may name a hill and a master class, both
            // optional. Bib ranges are kept in nullable FirstBib, LastBib and GroupBib with no
            // check between them, so the schema accepts, for example, FirstBib 20 with LastBib 10.
            // CupGroup, ExtraCompetitors and Ranked are required.
            migrationBuilder.CreateTable(
                name: "Classes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    HillId = table.Column<int>(type: "INTEGER", nullable: true),
                    MasterClassId = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedDistance = table.Column<decimal>(type: "TEXT", nullable: true),
                    CombinedPointFactor = table.Column<decimal>(type: "TEXT", nullable: true),
                    CombinedRankingClass = table.Column<string>(type: "TEXT", nullable: true),
                    CombinedStartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CombinedWave1 = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedWave2 = table.Column<int>(type: "INTEGER", nullable: true),
                    CupGroup = table.Column<int>(type: "INTEGER", nullable: false),
                    ExtraCompetitors = table.Column<int>(type: "INTEGER", nullable: false),
                    FirstBib = table.Column<int>(type: "INTEGER", nullable: true),
                    GroupBib = table.Column<int>(type: "INTEGER", nullable: true),
                    LastBib = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Ranked = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Classes", x => x.Id);
                    // This cascades from Competitions. Deleting a class then cascades on to its
                    // ClassRoundsInfo and LapsInfo rows.
                    table.ForeignKey(
                        name: "FK_Classes_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // HillId is optional with NoAction, so a class can exist without a hill.
                    // Deleting a referenced hill neither removes the class nor nulls HillId.
                    table.ForeignKey(
                        name: "FK_Classes_Hills_HillId",
                        column: x => x.HillId,
                        principalTable: "Hills",
                        principalColumn: "Id");
                    // MasterClassId works the same way: it is optional, has no delete action, and
                    // is not nulled when its master class is deleted.
                    table.ForeignKey(
                        name: "FK_Classes_MasterClasses_MasterClassId",
                        column: x => x.MasterClassId,
                        principalTable: "MasterClasses",
                        principalColumn: "Id");
                });

            // JumpingTeams belong to one competition and optionally to a team class. Bib and
            // CombinedBib are nullable and have no unique index, so duplicates pass the schema.
            // Unofficial is a required flag. Competitors join a team through their nullable
            // JumpingTeamId.
            migrationBuilder.CreateTable(
                name: "JumpingTeams",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    TeamClassId = table.Column<int>(type: "INTEGER", nullable: true),
                    Bib = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedBib = table.Column<int>(type: "INTEGER", nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Unofficial = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JumpingTeams", x => x.Id);
                    // A competition's teams cascade away with it, as do its competitors, which
                    // cascade from Competitions on their own. So one competition delete removes
                    // both ends of the Competitors-to-JumpingTeams link.
                    table.ForeignKey(
                        name: "FK_JumpingTeams_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // TeamClassId is optional with no delete action, so deleting a team class
                    // leaves the teams' TeamClassId values unchanged rather than clearing them.
                    table.ForeignKey(
                        name: "FK_JumpingTeams_TeamClasses_TeamClassId",
                        column: x => x.TeamClassId,
                        principalTable: "TeamClasses",
                        principalColumn: "Id");
                });

            // ClassRoundsInfo pairs a class with a RoundsInfo row and holds settings for that
            // pair. BaseGate and QualifiedNumber are nullable, while EnableWind, OrderIndex and
            // OrderRanked are required. No unique index covers ClassId together with RoundInfoId,
            // so the same pair may appear more than once.
            migrationBuilder.CreateTable(
                name: "ClassRoundsInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    ClassId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundInfoId = table.Column<int>(type: "INTEGER", nullable: false),
                    BaseGate = table.Column<int>(type: "INTEGER", nullable: true),
                    EnableWind = table.Column<bool>(type: "INTEGER", nullable: false),
                    OrderIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    OrderRanked = table.Column<bool>(type: "INTEGER", nullable: false),
                    QualifiedNumber = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ClassRoundsInfo", x => x.Id);
                    // Deleting a class removes every pairing that names it.
                    table.ForeignKey(
                        name: "FK_ClassRoundsInfo_Classes_ClassId",
                        column: x => x.ClassId,
                        principalTable: "Classes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a RoundsInfo row also removes its pairings. With foreign keys
                    // enforced, a pairing therefore cannot outlive either of its sides.
                    table.ForeignKey(
                        name: "FK_ClassRoundsInfo_RoundsInfo_RoundInfoId",
                        column: x => x.RoundInfoId,
                        principalTable: "RoundsInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LapsInfo rows each hang off one class through a required ClassId and cascade away
            // with it. OrderIndex is required and not unique. Distance, StartInterval, StartTime
            // and CustomName may be null.
            migrationBuilder.CreateTable(
                name: "LapsInfo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    ClassId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomName = table.Column<string>(type: "TEXT", nullable: true),
                    Distance = table.Column<decimal>(type: "TEXT", nullable: true),
                    OrderIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    StartInterval = table.Column<int>(type: "INTEGER", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LapsInfo", x => x.Id);
                    table.ForeignKey(
                        name: "FK_LapsInfo_Classes_ClassId",
                        column: x => x.ClassId,
                        principalTable: "Classes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Competitors carries the most links: a required CompetitionId plus five optional
            // keys, including two separate keys to Classes, ClassId and Class2Id. Besides Id and
            // CompetitionId, only Combined, CombinedStatus, HasLicense and LateEntry are required.
            // The bibs, gates, tags and combined times may all be null.
            migrationBuilder.CreateTable(
                name: "Competitors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Class2Id = table.Column<int>(type: "INTEGER", nullable: true),
                    ClassId = table.Column<int>(type: "INTEGER", nullable: true),
                    CompetitionId = table.Column<int>(type: "INTEGER", nullable: false),
                    DataCompetitorId = table.Column<int>(type: "INTEGER", nullable: true),
                    JumpingTeamId = table.Column<int>(type: "INTEGER", nullable: true),
                    Bib = table.Column<int>(type: "INTEGER", nullable: true),
                    Combined = table.Column<bool>(type: "INTEGER", nullable: false),
                    CombinedBib = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedFinishTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CombinedGate = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedGroupBib = table.Column<int>(type: "INTEGER", nullable: true),
                    CombinedReason = table.Column<string>(type: "TEXT", nullable: true),
                    CombinedStartTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CombinedStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CombinedTag = table.Column<string>(type: "TEXT", nullable: true),
                    CombinedTagSecondary = table.Column<string>(type: "TEXT", nullable: true),
                    CustomRunTime = table.Column<int>(type: "INTEGER", nullable: true),
                    GroupBib = table.Column<int>(type: "INTEGER", nullable: true),
                    HasLicense = table.Column<bool>(type: "INTEGER", nullable: false),
                    LapsBib = table.Column<int>(type: "INTEGER", nullable: true),
                    LateEntry = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Competitors", x => x.Id);
                    // Class2Id and ClassId both point to Classes with no delete action. Deleting a
                    // class neither removes its competitors nor nulls either key, and nothing
                    // stops a competitor from naming the same class in both.
                    table.ForeignKey(
                        name: "FK_Competitors_Classes_Class2Id",
                        column: x => x.Class2Id,
                        principalTable: "Classes",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Competitors_Classes_ClassId",
                        column: x => x.ClassId,
                        principalTable: "Classes",
                        principalColumn: "Id");
                    // This cascade removes a competition's competitors. Through the competitors'
                    // own cascades, it also removes their Laps and Rounds rows.
                    table.ForeignKey(
                        name: "FK_Competitors_Competitions_CompetitionId",
                        column: x => x.CompetitionId,
                        principalTable: "Competitions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // DataCompetitorId is optional with NoAction. Competitors keep the value when
                    // the DataCompetitors row is deleted, and deleting a competitor never removes
                    // its DataCompetitors row.
                    table.ForeignKey(
                        name: "FK_Competitors_DataCompetitors_DataCompetitorId",
                        column: x => x.DataCompetitorId,
                        principalTable: "DataCompetitors",
                        principalColumn: "Id");
                    // JumpingTeamId is optional with NoAction, so deleting a team leaves its
                    // members' JumpingTeamId as it was.
                    table.ForeignKey(
                        name: "FK_Competitors_JumpingTeams_JumpingTeamId",
                        column: x => x.JumpingTeamId,
                        principalTable: "JumpingTeams",
                        principalColumn: "Id");
                });

            // Laps rows belong to one competitor through a required CompetitorId, with a required
            // OrderIndex that is not unique. StartTime, SplitTime and FinishTime are dates stored
            // as TEXT. CustomRunTime, CustomRank, Gate and HeatGroup are nullable ints.
            migrationBuilder.CreateTable(
                name: "Laps",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitorId = table.Column<int>(type: "INTEGER", nullable: false),
                    CustomRank = table.Column<int>(type: "INTEGER", nullable: true),
                    CustomRunTime = table.Column<int>(type: "INTEGER", nullable: true),
                    FinishTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Gate = table.Column<int>(type: "INTEGER", nullable: true),
                    HeatGroup = table.Column<int>(type: "INTEGER", nullable: true),
                    OrderIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    SplitTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Laps", x => x.Id);
                    // Laps cascade from Competitors, so they go when their competitor is deleted.
                    // They also go when a competition is deleted, since competitors cascade from
                    // it.
                    table.ForeignKey(
                        name: "FK_Laps_Competitors_CompetitorId",
                        column: x => x.CompetitorId,
                        principalTable: "Competitors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rounds ties one competitor to one RoundsInfo row, both required. Besides a decimal
            // Distance and the wind values, it has five groups of nullable decimals, Flight,
            // Landing, Outrun and Style, each suffixed A to E like the HillsInfo Judge columns.
            // SpeedTime and WindSpeedTime are DateTime columns stored as TEXT, and the Timestamp
            // columns are long values stored as INTEGER. IgnoreGatePoints, LandingValue,
            // OverrideQualified and Status are required.
            migrationBuilder.CreateTable(
                name: "Rounds",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    CompetitorId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoundInfoId = table.Column<int>(type: "INTEGER", nullable: false),
                    Distance = table.Column<decimal>(type: "TEXT", nullable: true),
                    FlightA = table.Column<decimal>(type: "TEXT", nullable: true),
                    FlightB = table.Column<decimal>(type: "TEXT", nullable: true),
                    FlightC = table.Column<decimal>(type: "TEXT", nullable: true),
                    FlightD = table.Column<decimal>(type: "TEXT", nullable: true),
                    FlightE = table.Column<decimal>(type: "TEXT", nullable: true),
                    DisplayGate = table.Column<int>(type: "INTEGER", nullable: true),
                    Gate = table.Column<int>(type: "INTEGER", nullable: true),
                    IgnoreGatePoints = table.Column<bool>(type: "INTEGER", nullable: false),
                    LandingA = table.Column<decimal>(type: "TEXT", nullable: true),
                    LandingB = table.Column<decimal>(type: "TEXT", nullable: true),
                    LandingC = table.Column<decimal>(type: "TEXT", nullable: true),
                    LandingD = table.Column<decimal>(type: "TEXT", nullable: true),
                    LandingE = table.Column<decimal>(type: "TEXT", nullable: true),
                    LandingTimestamp = table.Column<long>(type: "INTEGER", nullable: true),
                    LandingValue = table.Column<int>(type: "INTEGER", nullable: false),
                    OutrunA = table.Column<decimal>(type: "TEXT", nullable: true),
                    OutrunB = table.Column<decimal>(type: "TEXT", nullable: true),
                    OutrunC = table.Column<decimal>(type: "TEXT", nullable: true),
                    OutrunD = table.Column<decimal>(type: "TEXT", nullable: true),
                    OutrunE = table.Column<decimal>(type: "TEXT", nullable: true),
                    OverrideQualified = table.Column<bool>(type: "INTEGER", nullable: false),
                    Reason = table.Column<string>(type: "TEXT", nullable: true),
                    ReceivedWind = table.Column<decimal>(type: "TEXT", nullable: true),
                    Speed = table.Column<decimal>(type: "TEXT", nullable: true),
                    SpeedTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    SpeedTimestamp = table.Column<long>(type: "INTEGER", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    StyleA = table.Column<decimal>(type: "TEXT", nullable: true),
                    StyleB = table.Column<decimal>(type: "TEXT", nullable: true),
                    StyleC = table.Column<decimal>(type: "TEXT", nullable: true),
                    StyleD = table.Column<decimal>(type: "TEXT", nullable: true),
                    StyleE = table.Column<decimal>(type: "TEXT", nullable: true),
                    Wind = table.Column<decimal>(type: "TEXT", nullable: true),
                    WindDistance = table.Column<decimal>(type: "TEXT", nullable: true),
                    WindLandingTimestamp = table.Column<long>(type: "INTEGER", nullable: true),
                    WindSpeedTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    WindSpeedTimestamp = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rounds", x => x.Id);
                    // This cascade removes a competitor's rounds when the competitor is deleted.
                    table.ForeignKey(
                        name: "FK_Rounds_Competitors_CompetitorId",
                        column: x => x.CompetitorId,
                        principalTable: "Competitors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Rounds also cascades from RoundsInfo, so each row has two cascade parents
                    // and goes when either one is deleted. A competition delete reaches Rounds
                    // through both.
                    table.ForeignKey(
                        name: "FK_Rounds_RoundsInfo_RoundInfoId",
                        column: x => x.RoundInfoId,
                        principalTable: "RoundsInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // What follows is one non-unique index per foreign-key column, 22 in all, each named
            // IX_ followed by the table and column. They serve lookups by parent key, including
            // the child-row lookups that cascade deletes make. None of them is unique, so the only
            // uniqueness the schema enforces is on the primary keys.
            migrationBuilder.CreateIndex(
                name: "IX_Classes_CompetitionId",
                table: "Classes",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Classes_HillId",
                table: "Classes",
                column: "HillId");

            migrationBuilder.CreateIndex(
                name: "IX_Classes_MasterClassId",
                table: "Classes",
                column: "MasterClassId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassRoundsInfo_ClassId",
                table: "ClassRoundsInfo",
                column: "ClassId");

            migrationBuilder.CreateIndex(
                name: "IX_ClassRoundsInfo_RoundInfoId",
                table: "ClassRoundsInfo",
                column: "RoundInfoId");

            // The two Classes keys on Competitors each get their own single-column index, so a
            // lookup on either ClassId or Class2Id has an index to use.
            migrationBuilder.CreateIndex(
                name: "IX_Competitors_Class2Id",
                table: "Competitors",
                column: "Class2Id");

            migrationBuilder.CreateIndex(
                name: "IX_Competitors_ClassId",
                table: "Competitors",
                column: "ClassId");

            migrationBuilder.CreateIndex(
                name: "IX_Competitors_CompetitionId",
                table: "Competitors",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_Competitors_DataCompetitorId",
                table: "Competitors",
                column: "DataCompetitorId");

            migrationBuilder.CreateIndex(
                name: "IX_Competitors_JumpingTeamId",
                table: "Competitors",
                column: "JumpingTeamId");

            migrationBuilder.CreateIndex(
                name: "IX_HillsInfo_CompetitionId",
                table: "HillsInfo",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_HillsInfo_HillId",
                table: "HillsInfo",
                column: "HillId");

            migrationBuilder.CreateIndex(
                name: "IX_JumpingTeams_CompetitionId",
                table: "JumpingTeams",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_JumpingTeams_TeamClassId",
                table: "JumpingTeams",
                column: "TeamClassId");

            migrationBuilder.CreateIndex(
                name: "IX_Laps_CompetitorId",
                table: "Laps",
                column: "CompetitorId");

            migrationBuilder.CreateIndex(
                name: "IX_LapsInfo_ClassId",
                table: "LapsInfo",
                column: "ClassId");

            migrationBuilder.CreateIndex(
                name: "IX_MasterClasses_CompetitionId",
                table: "MasterClasses",
                column: "CompetitionId");

            // MissingBibs.CompetitionId is indexed like the required keys, even though it is
            // nullable.
            migrationBuilder.CreateIndex(
                name: "IX_MissingBibs_CompetitionId",
                table: "MissingBibs",
                column: "CompetitionId");

            // Rounds gets separate indexes on CompetitorId and RoundInfoId but no composite index
            // on the pair.
            migrationBuilder.CreateIndex(
                name: "IX_Rounds_CompetitorId",
                table: "Rounds",
                column: "CompetitorId");

            migrationBuilder.CreateIndex(
                name: "IX_Rounds_RoundInfoId",
                table: "Rounds",
                column: "RoundInfoId");

            migrationBuilder.CreateIndex(
                name: "IX_RoundsInfo_CompetitionId",
                table: "RoundsInfo",
                column: "CompetitionId");

            migrationBuilder.CreateIndex(
                name: "IX_TeamClasses_CompetitionId",
                table: "TeamClasses",
                column: "CompetitionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops all fifteen tables and so all their data. Each table's indexes go with
            // the table, so none is dropped separately. ClassRoundsInfo, HillsInfo, Laps,
            // LapsInfo, MissingBibs and Rounds go first because no table references them.
            migrationBuilder.DropTable(
                name: "ClassRoundsInfo");

            migrationBuilder.DropTable(
                name: "HillsInfo");

            migrationBuilder.DropTable(
                name: "Laps");

            migrationBuilder.DropTable(
                name: "LapsInfo");

            migrationBuilder.DropTable(
                name: "MissingBibs");

            migrationBuilder.DropTable(
                name: "Rounds");

            // Competitors is dropped only after Laps and Rounds, the two tables that hold a
            // CompetitorId.
            migrationBuilder.DropTable(
                name: "Competitors");

            // RoundsInfo follows Rounds and ClassRoundsInfo, the only tables with a RoundInfoId.
            migrationBuilder.DropTable(
                name: "RoundsInfo");

            // Classes follows Competitors, ClassRoundsInfo and LapsInfo, since all three hold keys
            // to it.
            migrationBuilder.DropTable(
                name: "Classes");

            migrationBuilder.DropTable(
                name: "DataCompetitors");

            // JumpingTeams can go now that Competitors, its only referencing table, is gone.
            migrationBuilder.DropTable(
                name: "JumpingTeams");

            // Hills follows both HillsInfo and Classes, which held HillId keys.
            migrationBuilder.DropTable(
                name: "Hills");

            // MasterClasses follows Classes, and TeamClasses comes after JumpingTeams for the same
            // reason.
            migrationBuilder.DropTable(
                name: "MasterClasses");

            migrationBuilder.DropTable(
                name: "TeamClasses");

            // Competitions comes last, since every table that references it has been dropped by
            // this point.
            migrationBuilder.DropTable(
                name: "Competitions");
        }
    }
}
