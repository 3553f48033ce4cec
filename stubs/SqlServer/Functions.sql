-- Stands in for SQL Server built-in functions and operators that PostgreSQL lacks.
-- Applied by SqlServer.Executor on first use of each connection string; every statement is
-- idempotent (CREATE OR REPLACE). Identifiers unquoted, so they fold to lower case.

-- ISNULL(a, b): a unless it is null. The common type of both arguments is returned.
CREATE OR REPLACE FUNCTION isnull(a anycompatible, b anycompatible) RETURNS anycompatible
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(a, b)';
-- Text first: SQL Server keeps the type of the first argument (ISNULL(varcharColumn, 0) is text).
CREATE OR REPLACE FUNCTION isnull(a text, b text) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(a, b)';
CREATE OR REPLACE FUNCTION isnull(a text, b integer) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE(a, b::text)';

-- GETDATE(): the local date and time.
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';

-- Date arguments are anycompatible, so an untyped literal or parameter ('20240131') arrives as
-- text; DATEDIFF takes its first date as anyelement so that DATEDIFF(dd, 0, column) mixes a day
-- number with a date, with a text overload for an untyped first date.

-- Any SQL Server date argument as a timestamp: a number counts days from 1900-01-01 (SQL Server's
-- day 0); anything else (timestamp, date, text such as '20240131') goes through its text form.
CREATE OR REPLACE FUNCTION sqlserver_datetime(v anyelement) RETURNS timestamp
    LANGUAGE plpgsql STABLE AS $$
BEGIN
    IF v IS NULL THEN RETURN NULL; END IF;
    IF pg_typeof(v) IN ('smallint'::regtype, 'integer'::regtype, 'bigint'::regtype, 'numeric'::regtype,
                        'real'::regtype, 'double precision'::regtype) THEN
        RETURN timestamp '1900-01-01' + (v::text)::float8 * interval '1 day';
    END IF;
    RETURN (v::text)::timestamp;
END $$;

-- A SQL Server date part name or abbreviation ('dd', 'mm', 'yyyy', ...) as its full name.
CREATE OR REPLACE FUNCTION sqlserver_datepart(part text) RETURNS text
    LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    CASE lower(trim(part))
        WHEN 'year', 'yy', 'yyyy' THEN RETURN 'year';
        WHEN 'quarter', 'qq', 'q' THEN RETURN 'quarter';
        WHEN 'month', 'mm', 'm' THEN RETURN 'month';
        WHEN 'dayofyear', 'dy', 'y' THEN RETURN 'dayofyear';
        WHEN 'day', 'dd', 'd' THEN RETURN 'day';
        WHEN 'week', 'wk', 'ww' THEN RETURN 'week';
        WHEN 'weekday', 'dw', 'w' THEN RETURN 'weekday';
        WHEN 'hour', 'hh' THEN RETURN 'hour';
        WHEN 'minute', 'mi', 'n' THEN RETURN 'minute';
        WHEN 'second', 'ss', 's' THEN RETURN 'second';
        WHEN 'millisecond', 'ms' THEN RETURN 'millisecond';
        ELSE RAISE EXCEPTION 'unknown date part: %', part;
    END CASE;
END $$;

-- YEAR(d), MONTH(d), DAY(d).
CREATE OR REPLACE FUNCTION year(d anycompatible) RETURNS integer
    LANGUAGE sql STABLE AS 'SELECT extract(year FROM sqlserver_datetime(d))::integer';
CREATE OR REPLACE FUNCTION month(d anycompatible) RETURNS integer
    LANGUAGE sql STABLE AS 'SELECT extract(month FROM sqlserver_datetime(d))::integer';
CREATE OR REPLACE FUNCTION day(d anycompatible) RETURNS integer
    LANGUAGE sql STABLE AS 'SELECT extract(day FROM sqlserver_datetime(d))::integer';

-- DATEPART(part, d). The executor quotes a bare part (DATEPART(dd, x) -> DATEPART('dd', x)).
-- weekday counts from Sunday = 1 (SQL Server's default DATEFIRST 7).
CREATE OR REPLACE FUNCTION datepart(part text, d anycompatible) RETURNS integer
    LANGUAGE plpgsql STABLE AS $$
DECLARE t timestamp := sqlserver_datetime(d);
BEGIN
    RETURN CASE sqlserver_datepart(part)
        WHEN 'year' THEN extract(year FROM t)
        WHEN 'quarter' THEN extract(quarter FROM t)
        WHEN 'month' THEN extract(month FROM t)
        WHEN 'dayofyear' THEN extract(doy FROM t)
        WHEN 'day' THEN extract(day FROM t)
        WHEN 'week' THEN floor((extract(doy FROM t) + extract(dow FROM date_trunc('year', t)) - 1) / 7) + 1
        WHEN 'weekday' THEN extract(dow FROM t) + 1
        WHEN 'hour' THEN extract(hour FROM t)
        WHEN 'minute' THEN extract(minute FROM t)
        WHEN 'second' THEN floor(extract(second FROM t))
        WHEN 'millisecond' THEN floor(extract(milliseconds FROM t))::integer % 1000
    END;
END $$;

-- DATEADD(part, n, d): d moved by n parts (n truncated to a whole number, as SQL Server does).
CREATE OR REPLACE FUNCTION dateadd(part text, n float8, d anycompatible) RETURNS timestamp
    LANGUAGE plpgsql STABLE AS $$
DECLARE t timestamp := sqlserver_datetime(d); k integer := trunc(n);
BEGIN
    RETURN CASE sqlserver_datepart(part)
        WHEN 'year' THEN t + make_interval(years => k)
        WHEN 'quarter' THEN t + make_interval(months => 3 * k)
        WHEN 'month' THEN t + make_interval(months => k)
        WHEN 'week' THEN t + make_interval(days => 7 * k)
        WHEN 'hour' THEN t + make_interval(hours => k)
        WHEN 'minute' THEN t + make_interval(mins => k)
        WHEN 'second' THEN t + make_interval(secs => k)
        WHEN 'millisecond' THEN t + make_interval(secs => k / 1000.0)
        ELSE t + make_interval(days => k) -- day, dayofyear, weekday
    END;
END $$;

-- DATEDIFF(part, a, b): the number of part boundaries crossed from a to b (weeks start on Sunday).
CREATE OR REPLACE FUNCTION datediff(part text, a anyelement, b anycompatible) RETURNS integer
    LANGUAGE plpgsql STABLE AS $$
DECLARE x timestamp := sqlserver_datetime(a); y timestamp := sqlserver_datetime(b);
BEGIN
    RETURN CASE sqlserver_datepart(part)
        WHEN 'year' THEN extract(year FROM y) - extract(year FROM x)
        WHEN 'quarter' THEN (extract(year FROM y) * 4 + extract(quarter FROM y)) - (extract(year FROM x) * 4 + extract(quarter FROM x))
        WHEN 'month' THEN (extract(year FROM y) * 12 + extract(month FROM y)) - (extract(year FROM x) * 12 + extract(month FROM x))
        WHEN 'week' THEN floor((y::date - date '1899-12-31') / 7.0) - floor((x::date - date '1899-12-31') / 7.0)
        WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', y) - date_trunc('hour', x)) / 3600
        WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', y) - date_trunc('minute', x)) / 60
        WHEN 'second' THEN extract(epoch FROM date_trunc('second', y) - date_trunc('second', x))
        WHEN 'millisecond' THEN trunc(extract(epoch FROM y - x) * 1000)
        ELSE y::date - x::date -- day, dayofyear, weekday
    END;
END $$;

CREATE OR REPLACE FUNCTION datediff(part text, a text, b anycompatible) RETURNS integer
    LANGUAGE sql STABLE AS 'SELECT datediff(part, a::timestamp, b)';

-- LEN(s): length without trailing spaces.
CREATE OR REPLACE FUNCTION len(s text) RETURNS integer
    LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim(s))';

-- String concatenation with + ('a' + b): text + text is textcat. Numbers and dates keep their own +.
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+'
                   AND oprleft = 'text'::regtype AND oprright = 'text'::regtype) THEN
        CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
    END IF;
END $$;
