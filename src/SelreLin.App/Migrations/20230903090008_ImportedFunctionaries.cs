/*
 * Adds three nullable columns to an SQLite schema and records the shape of the whole model once
 * they exist. Up adds GreenTime to the Rounds table, CrotchExtra to Classes and
 * ImportedFunctionaries to Competitions. Down drops those same three columns, so Up followed by
 * Down restores the earlier schema but loses any values stored in them. BuildTargetModel describes
 * every entity type of the KModels context as of this migration, using string names: its columns
 * and store types, keys, indexes, relationships and navigations. EF Core reads this description as
 * the migration's target model instead of inspecting the current entity classes.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace SelreLin.App.Migrations
{
    /// <summary>
    /// Binds the migration to the KModels context, so the migration tools only apply it to that
    /// context's database. The Migration attribute gives the id that EF Core sorts to order
    /// migrations and records in its history table once the migration is applied.
    /// </summary>
    [DbContext(typeof(SelreLin.App.Data.KModels))]
    [Migration("20230903090008_ImportedFunctionaries")]
    public class ImportedFunctionaries : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The table named Rounds is the one the model maps the Jump entity to, not the Round
            // entity, which lives in RoundsInfo. The new GreenTime column therefore belongs to
            // each jump row. Because it is nullable, existing rows simply get NULL and no default
            // value is needed. The DateTime is stored as TEXT, as every DateTime column in this
            // model is.
            migrationBuilder.AddColumn<DateTime>(name: "GreenTime", table: "Rounds", type: "TEXT", nullable: true);
            // Nullable, so classes created before this migration read back as having no
            // CrotchExtra value rather than zero. Code that reads it has to handle null for those
            // older rows.
            migrationBuilder.AddColumn<int>(name: "CrotchExtra", table: "Classes", type: "INTEGER", nullable: true);
            // A plain nullable TEXT column on Competitions. The schema sets no length or format,
            // so any string the entity holds is stored as-is, and older competitions keep NULL
            // here.
            migrationBuilder.AddColumn<string>(
                name: "ImportedFunctionaries",
                table: "Competitions",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each Down step drops one column that Up added. The three columns are independent of
            // each other, so their order here does not matter, but dropping them deletes their
            // data for good.
            migrationBuilder.DropColumn(name: "GreenTime", table: "Rounds");
            migrationBuilder.DropColumn(name: "CrotchExtra", table: "Classes");
            // Removes ImportedFunctionaries from Competitions. The entity's matching property
            // would then have no column to map to, which is why Down is only meant to run
            // alongside rolling the model back as well.
            migrationBuilder.DropColumn(
                name: "ImportedFunctionaries",
                table: "Competitions");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // These model-level annotations record the proxy settings: lazy-loading proxies are on
            // and change-tracking proxies are off. With lazy loading, a navigation such as
            // Competitor.Jumps is loaded from the database the first time it is read, provided the
            // entity was created as a proxy.
            modelBuilder.HasAnnotation("ProductVersion", "7.0.2")
                .HasAnnotation("Proxies:ChangeTracking", false)
                .HasAnnotation("Proxies:CheckEquality", false)
                .HasAnnotation("Proxies:LazyLoading", true);

            // Entity types are named by string rather than by CLR type, so this description stays
            // valid even if the Class entity is later renamed or changed. Later calls to Entity
            // with the same name add to this configuration instead of replacing it.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Class", b =>
                {
                    // Id is the primary key declared by HasKey below. The SQLite provider stores
                    // int, bool and enum-like int properties as INTEGER.
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    // The SQLite provider stores decimal properties as TEXT, which keeps exact
                    // decimal digits but means SQLite compares such columns as strings rather than
                    // numbers.
                    b.Property<decimal?>("CombinedDistance")
                        .HasColumnType("TEXT");

                    b.Property<int?>("CombinedLaps")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("CombinedPointFactor")
                        .HasColumnType("TEXT");

                    b.Property<string>("CombinedRankingClass")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("CombinedStartTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("CombinedWave1")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CombinedWave2")
                        .HasColumnType("INTEGER");

                    // CompetitionId is a non-nullable int because the Competition relationship
                    // configured further down is required. Deleting a competition cascades to its
                    // classes.
                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CourseId")
                        .HasColumnType("INTEGER");

                    // This property description matches the column that Up adds to Classes. Both
                    // use INTEGER and allow null.
                    b.Property<int?>("CrotchExtra")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CupGroup")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ExtraCompetitors")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("FirstBib")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("GroupBib")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("HillId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("KombiMode")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("LastBib")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MasterClassId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    // Ranked is a bool persisted as INTEGER, so existing rows hold 0 or 1.
                    b.Property<bool>("Ranked")
                        .HasColumnType("INTEGER");

                    // Each entity in this model has a single int Id key. Foreign keys in other
                    // tables, such as ClassRound.ClassId, refer to it.
                    b.HasKey("Id");

                    // Each foreign key column of Class gets its own index: CompetitionId,
                    // CourseId, HillId and MasterClassId. That keeps lookups of the classes
                    // belonging to one parent from scanning the table.
                    b.HasIndex("CompetitionId");

                    b.HasIndex("CourseId");

                    b.HasIndex("HillId");

                    b.HasIndex("MasterClassId");

                    // The Class entity maps to a table with the plural name Classes. This is the
                    // table Up alters.
                    b.ToTable("Classes");
                });

            // ClassRound is an explicit link entity between Class and Round, not a hidden
            // many-to-many join. It carries its own data per pairing, such as OrderIndex,
            // BaseGate, EnableWind and QualifiedNumber.
            modelBuilder.Entity("SelreLin.App.Data.Entities.ClassRound", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("BaseGate")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ClassId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("EnableWind")
                        .HasColumnType("INTEGER");

                    // OrderIndex is a non-nullable int, so every link row has an explicit
                    // position. No uniqueness is declared, so two rows for the same class may
                    // share a value.
                    b.Property<int>("OrderIndex")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("OrderRanked")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("QualifiedNumber")
                        .HasColumnType("INTEGER");

                    // The foreign key to Round is named RoundInfoId, not RoundId, and matches the
                    // RoundsInfo table that Round maps to. The same column name is used on Jump.
                    b.Property<int>("RoundInfoId")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("RoundInfoId");

                    // The table is called ClassRoundsInfo, which differs from the entity name. Raw
                    // SQL must use this table name.
                    b.ToTable("ClassRoundsInfo");
                });

            // Competition is the root of the model. Most other entities hang off it through a
            // required CompetitionId, so deleting one competition removes the bulk of its data by
            // cascade.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Competition", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("AirTemp")
                        .HasColumnType("TEXT");

                    b.Property<int>("CcTagMode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Club")
                        .HasColumnType("TEXT");

                    b.Property<bool>("CoachRequest")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CombinedFormat")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CombinedGates")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("CustomClassOrder")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("DistanceGates")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Humidity")
                        .HasColumnType("TEXT");

                    // This matches the column that Up adds to Competitions: a nullable string
                    // stored as TEXT.
                    b.Property<string>("ImportedFunctionaries")
                        .HasColumnType("TEXT");

                    b.Property<int>("LapTimingMode")
                        .HasColumnType("INTEGER");

                    // Logo1, Logo2 and LogoFooter are byte arrays stored as BLOB inside the
                    // competition row itself. Loading a Competition therefore reads the image
                    // bytes as well.
                    b.Property<byte[]>("Logo1")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("Logo2")
                        .HasColumnType("BLOB");

                    b.Property<byte[]>("LogoFooter")
                        .HasColumnType("BLOB");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Place")
                        .HasColumnType("TEXT");

                    b.Property<int?>("PrologueInterval")
                        .HasColumnType("INTEGER");

                    b.Property<int>("PrologueTimingMode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SnowConditions")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("SnowTemp")
                        .HasColumnType("TEXT");

                    // StartTime is a nullable DateTime stored as TEXT. Whether it holds local or
                    // UTC time is not fixed by the schema.
                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("TEXT");

                    // Type, and the various Mode and Format columns, are non-nullable ints.
                    // Existing rows always have a value, even if that value is 0.
                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Weather")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Competition has no foreign keys of its own, so this table has no secondary
                    // index. Only the primary key is declared.
                    b.ToTable("Competitions");
                });

            // Competitor is one entry of a person in one competition. It refers to DataCompetitor
            // for personal data and carries per-competition values such as bibs, tags, status and
            // combined timing.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Competitor", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Bib")
                        .HasColumnType("INTEGER");

                    // Class2Id is a second, optional reference to a class, alongside ClassId. The
                    // relationship section configures it without an inverse collection, so
                    // Class.Competitors does not include competitors linked only through Class2Id.
                    b.Property<int?>("Class2Id")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("ClassId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Combined")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CombinedBib")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("CombinedFinishTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("CombinedGate")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CombinedGroupBib")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CombinedReason")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("CombinedStartTime")
                        .HasColumnType("TEXT");

                    b.Property<int>("CombinedStatus")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CombinedTag")
                        .HasColumnType("TEXT");

                    b.Property<string>("CombinedTagSecondary")
                        .HasColumnType("TEXT");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CustomRunTime")
                        .HasColumnType("INTEGER");

                    // DataCompetitorId is nullable, so a competitor row can exist without linked
                    // personal data. Code that reaches through DataCompetitor has to allow null.
                    b.Property<int?>("DataCompetitorId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("GroupBib")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("HasLicense")
                        .HasColumnType("INTEGER");

                    // JumpingPointsOverride is a nullable decimal stored as TEXT. Null means no
                    // override value is stored.
                    b.Property<decimal?>("JumpingPointsOverride")
                        .HasColumnType("TEXT");

                    b.Property<int?>("JumpingTeamId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("LapsBib")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("LateEntry")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("PhotoFinishOrder")
                        .HasColumnType("INTEGER");

                    // Competitor has five indexed foreign keys: Class2Id, ClassId, CompetitionId,
                    // DataCompetitorId and JumpingTeamId. Only CompetitionId is required.
                    b.HasKey("Id");

                    b.HasIndex("Class2Id");

                    b.HasIndex("ClassId");

                    b.HasIndex("CompetitionId");

                    b.HasIndex("DataCompetitorId");

                    b.HasIndex("JumpingTeamId");

                    // The Competitor entity maps to the Competitors table. Jumps and Laps
                    // reference it through CompetitorId and are deleted with it.
                    b.ToTable("Competitors");
                });

            modelBuilder.Entity("SelreLin.App.Data.Entities.Course", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Distance")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("HeightDiff")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MaximumClimb")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("TotalClimb")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.ToTable("Courses");
                });

            // DataCompetitor holds person-level data, such as names, birthdate, club, nation and
            // body measurements. It does not reference a competition, so one row can be shared by
            // many Competitor rows.
            modelBuilder.Entity("SelreLin.App.Data.Entities.DataCompetitor", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("Birthdate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Club")
                        .HasColumnType("TEXT");

                    b.Property<string>("CombinedTag")
                        .HasColumnType("TEXT");

                    b.Property<string>("District")
                        .HasColumnType("TEXT");

                    b.Property<int?>("FISCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Firstname")
                        .HasColumnType("TEXT");

                    b.Property<string>("FisFirstname")
                        .HasColumnType("TEXT");

                    b.Property<string>("FisLastname")
                        .HasColumnType("TEXT");

                    // Gender is a non-nullable int. What each number stands for is not defined by
                    // the schema.
                    b.Property<int>("Gender")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Lastname")
                        .HasColumnType("TEXT");

                    // The Meas columns are nullable decimals stored as TEXT, together with
                    // MeasTime, MeasComment and MeasuredBy. Any of them may be missing on a given
                    // person.
                    b.Property<decimal?>("MeasArm")
                        .HasColumnType("TEXT");

                    b.Property<string>("MeasComment")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MeasCrotch")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MeasFoot")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MeasHeight")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MeasNeck")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MeasSkis")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("MeasTime")
                        .HasColumnType("TEXT");

                    b.Property<string>("MeasuredBy")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nation")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Seed")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Team")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // DataCompetitors has no foreign keys and no secondary indexes. It is only
                    // referenced, by Competitor.
                    b.ToTable("DataCompetitors");
                });

            // Hill has two non-nullable decimals, KPoint and MeterValue, so every hill row must
            // supply them. All other numeric factors are nullable.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Hill", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("GateDistanceFactor")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("GateFactor")
                        .HasColumnType("TEXT");

                    // Gates is stored as a single TEXT value, not as a child table. Any structure
                    // inside the string is up to the code that reads and writes it.
                    b.Property<string>("Gates")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("HeadFactor")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("HillRecord")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("HillSize")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("JuryDistance")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("KPoint")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("MeterValue")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("TailFactor")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Hills is referenced by Class and by HillInfo. Deleting a hill cascades only
                    // to HillInfo, because the Class link is optional.
                    b.ToTable("Hills");
                });

            // HillInfo ties one hill to one competition. It holds seven parallel slots, numbered 1
            // to 7, for Designation, Jury and Person, plus five judge names, JudgeA to JudgeE.
            modelBuilder.Entity("SelreLin.App.Data.Entities.HillInfo", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Designation1")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation2")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation3")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation4")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation5")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation6")
                        .HasColumnType("TEXT");

                    b.Property<string>("Designation7")
                        .HasColumnType("TEXT");

                    // HillId is required, as is CompetitionId. The relationship section gives both
                    // a cascade delete, so a HillInfo row disappears if either its hill or its
                    // competition is deleted.
                    b.Property<int>("HillId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("JudgeA")
                        .HasColumnType("TEXT");

                    b.Property<string>("JudgeB")
                        .HasColumnType("TEXT");

                    b.Property<string>("JudgeC")
                        .HasColumnType("TEXT");

                    b.Property<string>("JudgeD")
                        .HasColumnType("TEXT");

                    b.Property<string>("JudgeE")
                        .HasColumnType("TEXT");

                    // Jury1 to Jury7 are bools stored as INTEGER, one per numbered slot. Each
                    // pairs positionally with the Designation and Person column of the same
                    // number.
                    b.Property<bool>("Jury1")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury2")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury3")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury4")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury5")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury6")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Jury7")
                        .HasColumnType("INTEGER");

                    // NumJudges is a non-nullable int stored alongside the five fixed judge
                    // columns. The schema does not tie its value to how many of those columns are
                    // filled.
                    b.Property<int>("NumJudges")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Person1")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person2")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person3")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person4")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person5")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person6")
                        .HasColumnType("TEXT");

                    b.Property<string>("Person7")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    b.HasIndex("HillId");

                    // The table name HillsInfo matches the Hill.HillsInfo and
                    // Competition.HillsInfo collection navigations configured below.
                    b.ToTable("HillsInfo");
                });

            // Jump maps to the table Rounds, which is why Up adds GreenTime to Rounds. Each row
            // belongs to one Competitor and one Round. Scores are kept as five lettered columns, A
            // to E, per group: Flight, Landing, Outrun and Style.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Jump", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitorId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Distance")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FinishTime")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FlightA")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FlightB")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FlightC")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FlightD")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("FlightE")
                        .HasColumnType("TEXT");

                    // Gate, JuryGate and OverrideGate are three separate nullable ints. The schema
                    // does not define which of them takes precedence.
                    b.Property<int?>("Gate")
                        .HasColumnType("INTEGER");

                    // This matches the column that Up adds to Rounds: a nullable DateTime stored
                    // as TEXT.
                    b.Property<DateTime?>("GreenTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("JuryGate")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("LandingA")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("LandingB")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("LandingC")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("LandingD")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("LandingE")
                        .HasColumnType("TEXT");

                    // The Timestamp columns are nullable longs stored as INTEGER, and they sit
                    // alongside DateTime columns such as SpeedTime that are stored as TEXT. The
                    // two kinds are separate values, not conversions of one another.
                    b.Property<long?>("LandingTimestamp")
                        .HasColumnType("INTEGER");

                    // LandingValue and Status are non-nullable ints, so every jump row has a value
                    // even before any score is entered.
                    b.Property<int>("LandingValue")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("OutrunA")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("OutrunB")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("OutrunC")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("OutrunD")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("OutrunE")
                        .HasColumnType("TEXT");

                    b.Property<int?>("OverrideGate")
                        .HasColumnType("INTEGER");

                    // OverrideQualified is a bool stored as INTEGER, so rows read back as 0 or 1
                    // and never NULL.
                    b.Property<bool>("OverrideQualified")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Reason")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("ReceivedWind")
                        .HasColumnType("TEXT");

                    b.Property<int>("RoundInfoId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Speed")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("SpeedTime")
                        .HasColumnType("TEXT");

                    b.Property<long?>("SpeedTimestamp")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("StyleA")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("StyleB")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("StyleC")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("StyleD")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("StyleE")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("Wind")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("WindDistance")
                        .HasColumnType("TEXT");

                    b.Property<long?>("WindLandingTimestamp")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("WindSpeedTime")
                        .HasColumnType("TEXT");

                    b.Property<long?>("WindSpeedTimestamp")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CompetitorId");

                    b.HasIndex("RoundInfoId");

                    // Both foreign keys of Jump are indexed and required. The relationship section
                    // makes them cascade from Competitor and from Round.
                    b.ToTable("Rounds");
                });

            // JumpingTeam groups competitors within a competition and may belong to a TeamClass.
            // Competitor.JumpingTeamId points here.
            modelBuilder.Entity("SelreLin.App.Data.Entities.JumpingTeam", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Bib")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CombinedBib")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("FISCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Nation")
                        .HasColumnType("TEXT");

                    // TeamClassId is optional. A team can exist without a team class, and deleting
                    // a TeamClass does not cascade to its teams.
                    b.Property<int?>("TeamClassId")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Unofficial")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    b.HasIndex("TeamClassId");

                    // The JumpingTeams table is indexed on CompetitionId and TeamClassId, which
                    // are its two foreign keys.
                    b.ToTable("JumpingTeams");
                });

            // Lap stores per-competitor timing rows: start, split and finish times, a gate and a
            // heat group. Each row is ordered by OrderIndex and belongs to exactly one competitor.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Lap", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitorId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CustomRank")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CustomRunTime")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("FinishTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Gate")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("HeatGroup")
                        .HasColumnType("INTEGER");

                    // OrderIndex is required but has no unique constraint. The schema alone does
                    // not stop two laps of one competitor from sharing a position.
                    b.Property<int>("OrderIndex")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("SplitTime")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompetitorId");

                    // Laps is deleted together with its competitor through the required cascading
                    // CompetitorId.
                    b.ToTable("Laps");
                });

            // LapInfo defines per-class lap settings: order, name, distance, start time and start
            // interval. It is separate from the per-competitor timing in Lap.
            modelBuilder.Entity("SelreLin.App.Data.Entities.LapInfo", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ClassId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("CustomName")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("Distance")
                        .HasColumnType("TEXT");

                    b.Property<int>("OrderIndex")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("StartInterval")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ClassId");

                    // The table LapsInfo is reached from Class through the LapsInfo navigation and
                    // cascades with its class.
                    b.ToTable("LapsInfo");
                });

            // MasterClass groups classes. Class.MasterClassId is optional, and MasterClass exposes
            // the Classes collection.
            modelBuilder.Entity("SelreLin.App.Data.Entities.MasterClass", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("Distance")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Laps")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("PointFactor")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("Wave1")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Wave2")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    b.HasIndex("CourseId");

                    // MasterClasses is indexed on its two foreign keys. CompetitionId is required
                    // and cascades; CourseId is optional.
                    b.ToTable("MasterClasses");
                });

            // MissingBib records a Number and a Combined flag. Unlike most entities its
            // CompetitionId is nullable, so a row may belong to no competition.
            modelBuilder.Entity("SelreLin.App.Data.Entities.MissingBib", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Combined")
                        .HasColumnType("INTEGER");

                    // Because CompetitionId is optional here, the relationship below has no
                    // cascade. Deleting a competition does not go through the cascade path for
                    // these rows.
                    b.Property<int?>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Number")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    // The entity maps to the MissingBibs table. No unique index is declared on
                    // Number, so duplicate numbers are not blocked by the schema.
                    b.ToTable("MissingBibs");
                });

            // Round is per-competition round information and maps to the table RoundsInfo. Jumps
            // and ClassRounds refer to it through RoundInfoId.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Round", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("AirTemp")
                        .HasColumnType("TEXT");

                    b.Property<bool>("CombinedTrial")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("EndTime")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("Humidity")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<int>("OrderIndex")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("QualifiedNumber")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("SnowTemp")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("StartTime")
                        .HasColumnType("TEXT");

                    b.Property<bool>("Style")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("Trial")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Weather")
                        .HasColumnType("TEXT");

                    // WindCount and WindSum are non-nullable, so a round always carries both,
                    // starting at zero unless set otherwise. WindMin and WindMax may be NULL.
                    b.Property<int>("WindCount")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("WindMax")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("WindMin")
                        .HasColumnType("TEXT");

                    // WindSum is a non-nullable decimal stored as TEXT, like the other decimals in
                    // this model.
                    b.Property<decimal>("WindSum")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    // The Round entity maps to RoundsInfo. The name Rounds belongs to Jump, so the
                    // two names are easy to confuse in raw SQL.
                    b.ToTable("RoundsInfo");
                });

            // TeamClass has the same Combined columns as Class, minus CombinedRankingClass. It
            // groups JumpingTeams through the Teams navigation.
            modelBuilder.Entity("SelreLin.App.Data.Entities.TeamClass", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("CombinedDistance")
                        .HasColumnType("TEXT");

                    b.Property<int?>("CombinedLaps")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("CombinedPointFactor")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("CombinedStartTime")
                        .HasColumnType("TEXT");

                    b.Property<int?>("CombinedWave1")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CombinedWave2")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CompetitionId")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("CourseId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CompetitionId");

                    b.HasIndex("CourseId");

                    // TeamClasses is deleted with its competition. Teams that reference it are not
                    // deleted, because JumpingTeam.TeamClassId is optional.
                    b.ToTable("TeamClasses");
                });

            // This second block for Class adds its relationships to the property setup above.
            // Calling Entity again for the same name extends that entity type.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Class", b =>
                {
                    // A required cascading relationship: a class cannot exist without a
                    // competition, and deleting the competition deletes its classes.
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("Classes")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Course, Hill and MasterClass links are optional and declare no OnDelete. EF
                    // Core's default for an optional relationship applies, not cascade, so
                    // deleting a course leaves its classes in place.
                    b.HasOne("SelreLin.App.Data.Entities.Course", "Course")
                        .WithMany("Classes")
                        .HasForeignKey("CourseId");

                    b.HasOne("SelreLin.App.Data.Entities.Hill", "Hill")
                        .WithMany("Classes")
                        .HasForeignKey("HillId");

                    // WithMany("Classes") names the inverse collection on MasterClass, so both
                    // sides of the link are navigable.
                    b.HasOne("SelreLin.App.Data.Entities.MasterClass", "MasterClass")
                        .WithMany("Classes")
                        .HasForeignKey("MasterClassId");

                    b.Navigation("Competition");

                    b.Navigation("Course");

                    b.Navigation("Hill");

                    b.Navigation("MasterClass");
                });

            // Both links of the ClassRound link entity are required and cascade. Deleting either
            // the Class or the Round removes the ClassRound rows between them.
            modelBuilder.Entity("SelreLin.App.Data.Entities.ClassRound", b =>
                {
                    // The inverse collection Class.ClassRounds is where a class lists its rounds
                    // through this link entity.
                    b.HasOne("SelreLin.App.Data.Entities.Class", "Class")
                        .WithMany("ClassRounds")
                        .HasForeignKey("ClassId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SelreLin.App.Data.Entities.Round", "Round")
                        .WithMany("ClassRounds")
                        .HasForeignKey("RoundInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Class");

                    b.Navigation("Round");
                });

            // Competitor has two links to Class. Only the one through ClassId has an inverse
            // collection.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Competitor", b =>
                {
                    // WithMany() with no name means Class has no collection for competitors linked
                    // through Class2Id. Those competitors are only reachable by querying on
                    // Class2Id.
                    b.HasOne("SelreLin.App.Data.Entities.Class", "Class2")
                        .WithMany()
                        .HasForeignKey("Class2Id");

                    // Optional link to the main class, with Class.Competitors as its inverse. No
                    // cascade applies, so deleting a class does not delete its competitors.
                    b.HasOne("SelreLin.App.Data.Entities.Class", "Class")
                        .WithMany("Competitors")
                        .HasForeignKey("ClassId");

                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("Competitors")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // DataCompetitor and JumpingTeam are optional parents. Competitors remain when
                    // either is deleted.
                    b.HasOne("SelreLin.App.Data.Entities.DataCompetitor", "DataCompetitor")
                        .WithMany("Competitors")
                        .HasForeignKey("DataCompetitorId");

                    b.HasOne("SelreLin.App.Data.Entities.JumpingTeam", "JumpingTeam")
                        .WithMany("Competitors")
                        .HasForeignKey("JumpingTeamId");

                    b.Navigation("Class");

                    b.Navigation("Class2");

                    b.Navigation("Competition");

                    b.Navigation("DataCompetitor");

                    b.Navigation("JumpingTeam");
                });

            // HillInfo has two required cascading parents, Competition and Hill. Whichever of the
            // two is deleted first removes the row.
            modelBuilder.Entity("SelreLin.App.Data.Entities.HillInfo", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("HillsInfo")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SelreLin.App.Data.Entities.Hill", "Hill")
                        .WithMany("HillsInfo")
                        .HasForeignKey("HillId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Competition");

                    b.Navigation("Hill");
                });

            // A jump is deleted when either its competitor or its round is deleted. Both foreign
            // keys are required.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Jump", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competitor", "Competitor")
                        .WithMany("Jumps")
                        .HasForeignKey("CompetitorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The inverse collection Round.Jumps uses RoundInfoId, the same foreign key
                    // name that ClassRound uses for Round.
                    b.HasOne("SelreLin.App.Data.Entities.Round", "Round")
                        .WithMany("Jumps")
                        .HasForeignKey("RoundInfoId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Competitor");

                    b.Navigation("Round");
                });

            // A team requires a competition and cascades with it. Its TeamClass is optional.
            modelBuilder.Entity("SelreLin.App.Data.Entities.JumpingTeam", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("JumpingTeams")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The inverse collection on TeamClass is named Teams, not JumpingTeams.
                    b.HasOne("SelreLin.App.Data.Entities.TeamClass", "TeamClass")
                        .WithMany("Teams")
                        .HasForeignKey("TeamClassId");

                    b.Navigation("Competition");

                    b.Navigation("TeamClass");
                });

            // Laps cascade from Competitor, so deleting a competition removes laps in two steps:
            // competition to competitor to lap.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Lap", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competitor", "Competitor")
                        .WithMany("Laps")
                        .HasForeignKey("CompetitorId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Competitor");
                });

            // LapInfo rows cascade from their Class. Since classes cascade from Competition,
            // deleting a competition removes them too.
            modelBuilder.Entity("SelreLin.App.Data.Entities.LapInfo", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Class", "Class")
                        .WithMany("LapsInfo")
                        .HasForeignKey("ClassId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Class");
                });

            // MasterClass requires a competition, while its course is optional, mirroring how
            // Class refers to Course.
            modelBuilder.Entity("SelreLin.App.Data.Entities.MasterClass", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("MasterClasses")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SelreLin.App.Data.Entities.Course", "Course")
                        .WithMany("MasterClasses")
                        .HasForeignKey("CourseId");

                    b.Navigation("Competition");

                    b.Navigation("Course");
                });

            // The only relationship to Competition in this model with no IsRequired and no
            // cascade. It matches the nullable CompetitionId on MissingBib.
            modelBuilder.Entity("SelreLin.App.Data.Entities.MissingBib", b =>
                {
                    // The inverse collection is Competition.MissingBibs, which is listed among
                    // Competition's navigations below.
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("MissingBibs")
                        .HasForeignKey("CompetitionId");

                    b.Navigation("Competition");
                });

            // Rounds cascade from Competition. Through Round, their Jumps and ClassRounds go as
            // well.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Round", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("Rounds")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Competition");
                });

            // TeamClass requires a competition and may reference a course, like Class and
            // MasterClass.
            modelBuilder.Entity("SelreLin.App.Data.Entities.TeamClass", b =>
                {
                    b.HasOne("SelreLin.App.Data.Entities.Competition", "Competition")
                        .WithMany("TeamClasses")
                        .HasForeignKey("CompetitionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SelreLin.App.Data.Entities.Course", "Course")
                        .WithMany("TeamClasses")
                        .HasForeignKey("CourseId");

                    b.Navigation("Competition");

                    b.Navigation("Course");
                });

            // These final blocks only declare the collection navigations on the principal side.
            // The relationships they belong to are configured in the blocks above.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Class", b =>
                {
                    b.Navigation("ClassRounds");

                    b.Navigation("Competitors");

                    b.Navigation("LapsInfo");
                });

            // Competition exposes eight collections. Every one of them is the inverse of a
            // relationship declared above, and all but MissingBibs cascade on delete.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Competition", b =>
                {
                    b.Navigation("Classes");

                    b.Navigation("Competitors");

                    b.Navigation("HillsInfo");

                    b.Navigation("JumpingTeams");

                    b.Navigation("MasterClasses");

                    b.Navigation("MissingBibs");

                    b.Navigation("Rounds");

                    b.Navigation("TeamClasses");
                });

            // Jumps and Laps are the two child collections of Competitor, both cascading from it.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Competitor", b =>
                {
                    b.Navigation("Jumps");

                    b.Navigation("Laps");
                });

            modelBuilder.Entity("SelreLin.App.Data.Entities.Course", b =>
                {
                    b.Navigation("Classes");

                    b.Navigation("MasterClasses");

                    b.Navigation("TeamClasses");
                });

            // DataCompetitor.Competitors lists every Competitor row linked to this person. It is
            // not limited to one competition.
            modelBuilder.Entity("SelreLin.App.Data.Entities.DataCompetitor", b =>
                {
                    b.Navigation("Competitors");
                });

            modelBuilder.Entity("SelreLin.App.Data.Entities.Hill", b =>
                {
                    b.Navigation("Classes");

                    b.Navigation("HillsInfo");
                });

            modelBuilder.Entity("SelreLin.App.Data.Entities.JumpingTeam", b =>
                {
                    b.Navigation("Competitors");
                });

            modelBuilder.Entity("SelreLin.App.Data.Entities.MasterClass", b =>
                {
                    b.Navigation("Classes");
                });

            // Round has two collections, ClassRounds and Jumps. Both come from foreign keys named
            // RoundInfoId.
            modelBuilder.Entity("SelreLin.App.Data.Entities.Round", b =>
                {
                    b.Navigation("ClassRounds");

                    b.Navigation("Jumps");
                });

            // TeamClass exposes its JumpingTeams under the name Teams, matching the
            // WithMany("Teams") call in the JumpingTeam block.
            modelBuilder.Entity("SelreLin.App.Data.Entities.TeamClass", b =>
                {
                    // This is the last navigation in the model. Every relationship configured
                    // above now has its named inverse collection declared, except the one through
                    // Class2Id, which has none.
                    b.Navigation("Teams");
                });
#pragma warning restore 612, 618
        }
    }
}
