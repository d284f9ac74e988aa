-- The deployment history tables that ConstansID.IDS_QRY_LoadOld reads, with the columns it reads
-- and joins on. Create a database with: sqlite3 deployments.db < schema.sql
CREATE TABLE Scans (
    ScansID INTEGER PRIMARY KEY,
    Session INTEGER
);

-- Scheduled: 0 not scheduled, 1 scheduled, 2 auto-remediation, 3 auto-remediation with download
-- errors. Type: the deployment task type (DeploymentTaskType). TaskID: the scheduled task's ID.
CREATE TABLE Deployments (
    DeploymentsID INTEGER PRIMARY KEY,
    Scheduled INTEGER NOT NULL,
    Type INTEGER NOT NULL,
    DateStarted DATETIME,
    TaskID INTEGER NOT NULL,
    ScansID INTEGER REFERENCES Scans (ScansID)
);

-- One row a target computer. Completed: the computer's status (CompDeployStatus).
CREATE TABLE Deployment (
    DeploymentID INTEGER PRIMARY KEY,
    DeploymentsID INTEGER NOT NULL REFERENCES Deployments (DeploymentsID),
    Target TEXT,
    Completed INTEGER NOT NULL,
    Error TEXT
);

-- One row a patch or package on a computer. Type: PatchDeployType; Completed: PatchStatus.
CREATE TABLE DeploymentDetails (
    DeploymentDetailsID INTEGER PRIMARY KEY,
    DeploymentID INTEGER NOT NULL REFERENCES Deployment (DeploymentID),
    DisplayName TEXT,
    Type INTEGER NOT NULL,
    Completed INTEGER NOT NULL
);
