-- The tables Spotfire reads: the report names and the generated report data.
CREATE TABLE ReportNames (
    ReportNamesId int PRIMARY KEY,
    ReportName nvarchar(100)
);

CREATE TABLE ReportData (
    ReportId int NOT NULL,
    Item nvarchar(200),
    Amount decimal(18,2)
);
