// Front end entry point; the single-page client is deployed into this folder.
