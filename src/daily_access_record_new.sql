CREATE TABLE daily_access_record_new (CARD_NUMBER varchar2(50), EVENTLINK varchar2(50), EMP_NAME varchar2(200), EMP_ID varchar2(50), EVENTTIME varchar2(50), EVENTTEXT varchar2(200));
