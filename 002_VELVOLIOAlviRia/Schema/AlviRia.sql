-- Tables that VELVOLIO.AlviRia reads: settings merged by AlviRiaConfig.LoadFromDatabase and the
-- language strings of DatabaseStringProvider.
CREATE TABLE dbo.SYSWEBCONFIG (
    PF_KEY NVARCHAR(50) NOT NULL PRIMARY KEY,
    PF_VALUE NVARCHAR(MAX) NULL
)
GO
CREATE TABLE dbo.SYSLANGSTRING (
    LANG NVARCHAR(20) NOT NULL,
    RS_KEY NVARCHAR(200) NOT NULL,
    RS_VALUE NVARCHAR(2000) NULL,
    PRIMARY KEY (LANG, RS_KEY)
)
GO
