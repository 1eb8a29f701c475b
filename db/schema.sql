-- Calsarex schema for MariaDB (the code's MySql branch)

-- 用户（Calsarex.Security.Domain.Users）
CREATE TABLE Calsarex_Sec_Users (
  UserId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LoginName VARCHAR(50),
  Password VARCHAR(100),
  RealName VARCHAR(50),
  Email VARCHAR(100),
  RolesId INT NOT NULL DEFAULT 0,
  Remarks VARCHAR(500),
  LastLoginTime DATETIME,
  LastLoginIP VARCHAR(50),
  LoginType VARCHAR(50),
  SystemLanguage INT NOT NULL DEFAULT 0,
  SystemSkin VARCHAR(50),
  Logo VARCHAR(255),
  CreateDate DATETIME, CreateUser VARCHAR(50), UpdateDate DATETIME, UpdateUser VARCHAR(50),
  IsDel BIT NOT NULL DEFAULT 0, State INT NOT NULL DEFAULT 0, Sort BIGINT NOT NULL DEFAULT 0
);

-- 角色（Calsarex.Security.Domain.Roles）
CREATE TABLE Calsarex_Sec_Roles (
  RoleId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ParentId INT NOT NULL DEFAULT 0,
  Depth INT NOT NULL DEFAULT 0,
  RoleName VARCHAR(50),
  Remarks VARCHAR(500),
  MenuJurisdiction TEXT,
  ColumnJurisdiction TEXT,
  SubjectColumnJurisdiction TEXT,
  SubSiteColumnJurisdiction TEXT,
  WorkFlowJurisdiction TEXT,
  CategoryJurisdiction TEXT,
  CreateDate DATETIME, CreateUser VARCHAR(50), UpdateDate DATETIME, UpdateUser VARCHAR(50),
  IsDel BIT NOT NULL DEFAULT 0, State INT NOT NULL DEFAULT 0, Sort BIGINT NOT NULL DEFAULT 0
);

-- 数据导出脚本（DataExportScript：无 TableName，表名即类名，主键 Id）
CREATE TABLE DataExportScript (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Title VARCHAR(200),
  SqlScript TEXT,
  CreateDate DATETIME, CreateUser VARCHAR(50), UpdateDate DATETIME, UpdateUser VARCHAR(50),
  IsDel BIT NOT NULL DEFAULT 0, State INT NOT NULL DEFAULT 0, Sort BIGINT NOT NULL DEFAULT 0
);
