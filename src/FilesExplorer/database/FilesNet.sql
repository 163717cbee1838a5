-- Files.Net users. make creates database/FilesNet.db from this file with sqlite3 when it is missing.
create table FilesUser (
	PribenixUserID varchar(12) not null primary key collate nocase,
	PribenixUserPwd varchar(32) not null,
	PribenixUserGrade integer not null default 0,
	UserFileType varchar(254) not null default '*',
	UserRootDir varchar(254) not null default '/',
	UserDefaultDir varchar(254) not null default '/',
	UserMaxFileSize integer not null default 500000,
	UserDirPageSize integer not null default 20,
	UserFilePageSize integer not null default 20
);
-- the administrator: admin / admin888
insert into FilesUser values ('admin','7FEF6171469E80D32C0559F88B377245',1,'*','/','/',500000,20,20);
