-- The tables and the function that the jobs' SQL uses (SQL Server), only the columns it uses.

-- Sea-export bills (JobWLXXSave).
create table op_seae_edi (
    MFNO nvarchar(50) not null primary key,
    MBLNO nvarchar(50),
    HBLNO nvarchar(50),
    INPUTDATE datetime,
    SENDTIME datetime,
    ETD datetime,
    ISdelete int default 0
)
GO

-- Customs statuses of a bill (JobWLXXGet); EdiStatusDAL.Insert relies on this column order.
create table op_seae_edi_status (
    GID nvarchar(36) not null primary key,
    MFNO nvarchar(50),
    MBLNO nvarchar(50),
    STATUSTEXT nvarchar(50),
    STATUSTIME datetime,
    CREATETIME datetime,
    ShenBaoXiangShu nvarchar(20)
)
GO

-- The queue of bills to ask the tracking service about, lowest id first.
create table WLXX_MBLNO (
    id int identity(1,1) not null primary key,
    MBLNO nvarchar(50),
    MFNO nvarchar(50),
    ISMAIN int
)
GO

create table wlxx_mblno_1 (
    id int identity(1,1) not null primary key,
    MBLNO nvarchar(50),
    MFNO nvarchar(50),
    ISMAIN int
)
GO

-- D6 sea-export bills (JobWLXXSave_D6, JobWLXXGet_D6).
create table t_op_seae_edi (
    编号 nvarchar(50) not null primary key,
    主提单号 nvarchar(50),
    分提单号 nvarchar(50),
    EDI类型 nvarchar(10),
    录入日期 datetime,
    开船日期 datetime,
    申报状态 nvarchar(50),
    状态日期 datetime
)
GO

-- The bill number that JobWLXXSave queues for a bill: HBLNO when not blank, else MBLNO.
create function dbo.getblno(@mfno nvarchar(50)) returns nvarchar(50) as
begin
    return (select case when isnull(HBLNO,'')<>'' then HBLNO else MBLNO end from op_seae_edi where MFNO=@mfno)
end
GO
