CREATE TABLE IF NOT EXISTS materialdept (
    MaterialDeptCode VARCHAR(20) NOT NULL PRIMARY KEY,
    MaterialDeptName VARCHAR(100) NOT NULL,
    deleted TINYINT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;

CREATE TABLE IF NOT EXISTS report_material_grouping (
    GroupingID INT NOT NULL,
    SubGroupingID INT NOT NULL,
    GroupingName VARCHAR(100) NOT NULL,
    MaterialDeptCode VARCHAR(20) NOT NULL,
    Ordering INT NOT NULL DEFAULT 0,
    PRIMARY KEY (GroupingID, SubGroupingID, MaterialDeptCode)
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_unicode_ci;
