-- Tables that only the given SQL names (the shift log written by OperTicketWFMethods.AddDutyLog
-- and AddEndDutyLog). The database stand-in runs this file on a new database.
CREATE TABLE IF NOT EXISTS lu_retype (ty_no TEXT, ty_unit TEXT);
CREATE TABLE IF NOT EXISTS c_shiftinfo (si_code TEXT, si_retype TEXT);
CREATE TABLE IF NOT EXISTS C_RECORD (re_sicode TEXT, re_type INTEGER, re_content TEXT, re_time DATETIME,
  re_raiser TEXT, re_raisetime DATETIME, re_unit TEXT, re_event TEXT, re_isauto INTEGER, re_isrep INTEGER,
  re_lkover INTEGER, re_company TEXT, sy_ib TEXT, sy_is DATETIME, sy_ub TEXT, sy_us DATETIME,
  deleteflag INTEGER, re_top INTEGER);
