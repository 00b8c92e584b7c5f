-- Sample bills for the README's start, dated today; their bill numbers are those of
-- stubs/tracking-data.json, but for SAMPLE-B003, which the tracking service doesn't know.
-- The SQL Server stand-in gives this script, after sql/schema.sql, to each database it makes.
insert into op_seae_edi (MFNO, MBLNO, HBLNO, INPUTDATE, SENDTIME, ETD, ISdelete) values
    ('SAMPLE-M001', 'SAMPLE-B001', '', getdate(), getdate(), getdate(), 0),
    ('SAMPLE-M002', 'SAMPLE-B002', '', getdate(), getdate(), getdate(), 0),
    ('SAMPLE-M003', 'SAMPLE-B003', '', getdate(), getdate(), getdate(), 0)
GO

insert into t_op_seae_edi (编号, 主提单号, 分提单号, EDI类型, 录入日期, 开船日期, 申报状态) values
    ('D6-0001', 'SAMPLE-D001', '', 'CN', getdate(), getdate(), ''),
    ('D6-0002', 'SAMPLE-D002', '', 'US', getdate(), getdate(), '')
GO
