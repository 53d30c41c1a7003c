-- The vault database. SQLite stands in for the SQL Server database; the bracketed names are
-- the ones the product's own SQL uses. Make a vault with: sqlite3 vault.db < src/Vault.sql
CREATE TABLE [LibWorkFlows] (
    [WorkFlowId] INTEGER PRIMARY KEY,
    [Name] TEXT NOT NULL,
    [SchemaVersion] INTEGER NOT NULL
);
INSERT INTO [LibWorkFlows] ([Name], [SchemaVersion]) VALUES ('Default', 200);

-- Folders and files; a path is rooted at '\' and uses '\' between its parts.
CREATE TABLE [VaultItems] (
    [Path] TEXT PRIMARY KEY COLLATE NOCASE,
    [IsDirectory] INTEGER NOT NULL,
    [Modified] TEXT NOT NULL,
    [ModifiedBy] TEXT,
    [Computer] TEXT,
    [Comment] TEXT
);
INSERT INTO [VaultItems] ([Path], [IsDirectory], [Modified]) VALUES ('\', 1, '2000-01-01 00:00:00');

-- Each checked-in revision of a file, with its content.
CREATE TABLE [Revisions] (
    [Path] TEXT NOT NULL COLLATE NOCASE,
    [Revision] INTEGER NOT NULL,
    [Content] BLOB NOT NULL,
    [Modified] TEXT NOT NULL,
    [ModifiedBy] TEXT,
    [Computer] TEXT,
    [Comment] TEXT,
    PRIMARY KEY ([Path], [Revision])
);

-- Drafts saved from the hosts' open files.
CREATE TABLE [Drafts] (
    [DraftId] INTEGER PRIMARY KEY,
    [Path] TEXT NOT NULL,
    [Content] BLOB NOT NULL,
    [Modified] TEXT NOT NULL,
    [ModifiedBy] TEXT,
    [Computer] TEXT,
    [Comment] TEXT
);

-- What was done to the vault's items, with its comment.
CREATE TABLE [History] (
    [HistoryId] INTEGER PRIMARY KEY,
    [Path] TEXT NOT NULL,
    [Action] TEXT NOT NULL,
    [Comment] TEXT,
    [Modified] TEXT NOT NULL,
    [ModifiedBy] TEXT,
    [Computer] TEXT
);

-- Permissions denied on a path and everything below it (FileSystemPermission and
-- SecurityPermission bits); a path with no row above it is allowed everything.
CREATE TABLE [Permissions] (
    [Path] TEXT PRIMARY KEY COLLATE NOCASE,
    [DeniedFileSystem] INTEGER NOT NULL DEFAULT 0,
    [DeniedSecurity] INTEGER NOT NULL DEFAULT 0
);
